using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// 武學受影響單位
    /// </summary>
    public enum Affected
    {
        /// <summary>
        /// 隊友
        /// </summary>
        Teammate,

        /// <summary>
        /// 盟友(NPC)
        /// </summary>
        Ally,

        /// <summary>
        /// 敵人
        /// </summary>
        Enemy,

        /// <summary>
        /// 自身
        /// </summary>
        [DisplayName("自身")]
        Myself
    }
}
