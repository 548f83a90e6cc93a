using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// 角色人物數值
    /// </summary>
    public enum CharacterProperty
    {
        #region 基本狀態
        /// <summary>
        /// 氣血
        /// </summary>
        [DisplayName("氣血")]
        HP = 50,

        /// <summary>
        /// 氣血上限
        /// </summary>
        [DisplayName("氣血上限")]
        MaxHP = 51,

        /// <summary>
        /// 內力
        /// </summary>
        [DisplayName("內力")]
        MP = 52,

        /// <summary>
        /// 內力上限
        /// </summary>
        [DisplayName("內力上限")]
        MaxMP = 53,

        /// <summary>
        /// 精力
        /// </summary>
        [DisplayName("精力")]
        AP = 54,

        /// <summary>
        /// 精力上限
        /// </summary>
        [DisplayName("精力上限")]
        MaxAP = 55,

        /// <summary>
        /// 每回合回復精力
        /// </summary>
        [DisplayName("每回合回復精力")]
        RecoverAP = 56,

        /// <summary>
        /// 速度
        /// </summary>
        [DisplayName("速度")]
        Speed = 57,

        /// <summary>
        /// 體魄
        /// </summary>
        [DisplayName("體魄")]
        Physique = 58,

        /// <summary>
        /// 資質
        /// </summary>
        [DisplayName("資質")]
        Intelligence = 59,

        /// <summary>
        /// ZOC
        /// </summary>
        [DisplayName("ZOC")]
        ZOC = 60,
        #endregion

        #region 其他
        /// <summary>
        /// 金錢
        /// </summary>
        [DisplayName("金錢")]
        Money = 108,

        /// <summary>
        /// 狂狷
        /// </summary>
        [DisplayName("狂狷")]
        Madness = 109,

        /// <summary>
        /// 正義值
        /// </summary>
        [DisplayName("正義 (道德)")]
        Moral = 110,

        /// <summary>
        /// 江湖聲望
        /// </summary>
        [DisplayName("江湖聲望")]
        Reputation = 111,

        /// <summary>
        /// 陰陽值
        /// </summary>
        [DisplayName("陰陽")]
        YinAndYang = 112,
        #endregion

        #region 武學類別 //301-310
        /// <summary>
        /// 搏擊
        /// </summary>
        [DisplayName("搏擊")]
        Fight = 301,

        /// <summary>
        /// 劍法
        /// </summary>
        [DisplayName("劍法")]
        Sword = 302,

        /// <summary>
        /// 刀法
        /// </summary>
        [DisplayName("刀法")]
        Blade = 303,

        /// <summary>
        /// 槍棍
        /// </summary>
        [DisplayName("槍棍")]
        Spear = 304,

        /// <summary>
        /// 暗器
        /// </summary>
        [DisplayName("暗器")]
        Arrow = 305,

        /// <summary>
        /// 短兵
        /// </summary>
        [DisplayName("短兵")]
        Short = 306,

        /// <summary>
        /// 醫術
        /// </summary>
        [DisplayName("醫術")]
        Doctor = 307,

        /// <summary>
        /// 毒術
        /// </summary>
        [DisplayName("毒術")]
        Poison = 308,

        /// <summary>
        /// 內功
        /// </summary>
        [DisplayName("內功")]
        Neigong = 309,

        /// <summary>
        /// 輕功
        /// </summary>
        [DisplayName("輕功")]
        Qinggong = 310,
        #endregion

        #region 工作知識類別 321-32X
        /// <summary>
        /// 藥草
        /// </summary>
        [DisplayName("藥學知識")]
        HurbKnowledge = 321,

        /// <summary>
        /// 礦物知識
        /// </summary>
        [DisplayName("礦物知識")]
        MineralKnowledge = 322,

        /// <summary>
        /// 偷竊知識
        /// </summary>
        [DisplayName("竊盜知識")]
        StealKnowledge = 323,

        /// <summary>
        /// 商業知識
        /// </summary>
        [DisplayName("商學知識")]
        BusinessKnowledge = 324,
        #endregion
        
        #region 狀態
        /// <summary>
        /// 內傷
        /// </summary>
        [DisplayName("內傷")]
        Injured = 400,

        /// <summary>
        /// 外傷
        /// </summary>
        [DisplayName("外傷")]
        Wounded = 401,

        /// <summary>
        /// 中毒
        /// </summary>
        [DisplayName("中毒")]
        Poisoned = 402,

        /// <summary>
        /// 封穴
        /// </summary>
        [DisplayName("封穴")]
        Sealed = 403,

        /// <summary>
        /// 迷惑
        /// </summary>
        [DisplayName("異常/迷惑")]
        Confused = 404,

        /// <summary>
        /// 暈眩
        /// </summary>
        [DisplayName("異常/暈眩")]
        Dazed = 405,

        /// <summary>
        /// 分筋
        /// </summary>
        [DisplayName("異常/分筋")]
        Cramped = 406,

        /// <summary>
        /// 錯骨
        /// </summary>
        [DisplayName("異常/錯骨")]
        Sprained = 407,

        /// <summary>
        /// 散功
        /// </summary>
        [DisplayName("異常/散功")]
        Exhausted = 408,

        /// <summary>
        /// 冰封
        /// </summary>
        [DisplayName("異常/冰封")]
        Frozen = 409,

        /// <summary>
        /// 醉意
        /// </summary>
        [DisplayName("異常/醉意")]
        Drunk = 410,
        #endregion
    }
}
