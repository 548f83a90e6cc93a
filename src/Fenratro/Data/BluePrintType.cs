using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// 鍛造圖種類
    /// </summary>
    public enum BluePrintType
    {
        /// <summary>
        /// 身體武器
        /// </summary>
        [DisplayName("身體武器")]
        Fight = 1, 
        
        /// <summary>
        /// 劍
        /// </summary>
        [DisplayName("劍器")]
        Sword = 2,

        /// <summary>
        /// 刀
        /// </summary>
        [DisplayName("刀器")]
        Blade = 3,

        /// <summary>
        /// 長兵器
        /// </summary>
        [DisplayName("長兵器")]
        Long = 4,

        /// <summary>
        /// 短兵器
        /// </summary>
        [DisplayName("短兵器")]
        Short = 5,

        /// <summary>
        /// 遠兵器
        /// </summary>
        [DisplayName("箭器")]
        Arrow = 6,

        /// <summary>
        /// 防具
        /// </summary>
        [DisplayName("防具")]
        Armor = 7,
    }
}
