/*
 * Damage kinds, each member given an explicit value from -1 to 13.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum HurtType
    {
        /// <summary>
        /// None is -1, so the default value 0 is Less, not None.
        /// </summary>
        [DisplayName("無")]
        None = -1,

        [DisplayName("傷害減免")]
        Less = 0,

        /// <summary>
        /// Fight to Short (1 to 6) sit 300 below CharacterProperty Fight to Short (301 to 306); for
        /// example Sword is 2 here and 302 there.
        /// </summary>
        [DisplayName("搏擊傷害")]
        Fight = 1,

        [DisplayName("劍法傷害")]
        Sword = 2,

        [DisplayName("刀法傷害")]
        Blade = 3,

        [DisplayName("槍棍傷害")]
        Spear = 4,

        [DisplayName("暗器傷害")]
        Arrow = 5,

        [DisplayName("短兵傷害")]
        Short = 6,

        [DisplayName("其他傷害")]
        Other = 7,

        [DisplayName("雙劍傷害")]
        TwoSword = 8,

        [DisplayName("雙刀傷害")]
        TwoBlade = 9,

        [DisplayName("刀劍傷害")]
        BladeSword = 10,

        [DisplayName("弓箭傷害")]
        Bow = 11,

        [DisplayName("極應力属性")]
        極應力属性 = 12,

        [DisplayName("真實被穿透")]
        真實被穿透 = 13
    }
}
