/*
 * Creature categories and their subtypes; dividing a subtype's value by 100 gives its category's
 * value.
 */
using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// 遊戲中動物/生物歸屬的類型
    /// 100-199 動物
    /// 200-299 人類
    /// </summary>
    public enum CreatureType
    {
        None,

        /// <summary>
        /// Animal is 1 by implicit numbering, after None = 0.
        /// </summary>
        Animal,

        /// <summary>
        /// Animal + 100 makes 101, and the animals after it run to Animal_Bear = 109; for example
        /// Animal_Tiger is 104, and 104 / 100 = 1 = Animal.
        /// </summary>
        [DisplayName("動物/野豬")]
        Animal_Pig = Animal + 100,

        [DisplayName("動物/猴子")]
        Animal_Monkey,

        [DisplayName("動物/狼")]
        Animal_Wolf,

        [DisplayName("動物/老虎")]
        Animal_Tiger,

        [DisplayName("動物/花豹")]
        Animal_Leopard,

        [DisplayName("動物/蛇")]
        Animal_Snake,

        [DisplayName("動物/老鷹")]
        Animal_Eagle,

        [DisplayName("動物/鱷魚")]
        Animal_Crocodile,

        [DisplayName("動物/熊")]
        Animal_Bear,

        /// <summary>
        /// Set to 2 explicitly; left implicit, it would follow Animal_Bear as 110.
        /// </summary>
        Human = 2,

        [DisplayName("人類/流寇")]
        Human_Bandit = 201,

        [DisplayName("人類/盜賊")]
        Human_Thief,

        [DisplayName("人類/士兵")]
        Human_Soldier,

        [DisplayName("人類/不赦樓")]
        Human_Buserlow,

        [DisplayName("人類/僧人")]
        Human_Monk,

        [DisplayName("人類/拜火教徒")]
        Human_Zoroastrianism,

        [DisplayName("人類/青城弟子")]
        Human_QingCheng,

        [DisplayName("人類/擎天寨眾")]
        Human_QingTien,

        [DisplayName("人類/山魈惡鬼")]
        Human_Ghost,

        [DisplayName("人類/狼蠻")]
        Human_LangMan,

        [DisplayName("人類/金石谷")]
        Human_JingShiGu,

        [DisplayName("人類/蔘王山")]
        Human_ShenWangShan,
    }
}
