using EnumsNET;
using System;

namespace Fenratro.Battle
{
    /// <summary>戰鬥單位陣營</summary>
    [Flags]
    public enum Party
    {
        /// <summary>
        /// 玩家操控腳色
        /// </summary>
        [DisplayName("玩家操控腳色")]
        Player = 1,

        /// <summary>
        /// 敵方腳色
        /// </summary>
        [DisplayName("敵方腳色")]
        Enemy = 4,

        /// <summary>
        /// 友方腳色(非玩家操控)
        /// </summary>
        [DisplayName("友方腳色 (非玩家操控)")]
        Companion = 2,

        /// <summary>
        /// 第三方腳色(會打我方跟敵方)
        /// </summary>
        [DisplayName("第三方腳色 (會打我方跟敵方)")]
        Third = 8,
    }
}
