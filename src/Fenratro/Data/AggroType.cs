namespace Fenratro.Data
{
    /// <summary>
    /// 仇恨影響單位
    /// </summary>
    public enum AggroType
    {
        /// <summary>
        /// 僅目標
        /// </summary>
        Target,

        /// <summary>
        /// 全體敵人
        /// </summary>
        Enemys,

        /// <summary>
        /// 全體盟友
        /// </summary>
        Allys
    }
}
