namespace Fenratro.Features.Steering
{
    /// <summary>
    /// Walker is first, so it is value 0 and the default; append new modes to keep stored values
    /// stable.
    /// </summary>
    public enum eSteererMode
    {
        /// <summary>
        /// 一般游走
        /// </summary>
        Walker,
        /// <summary>
        /// 跟隨
        /// </summary>
        Follower,
        /// <summary>
        /// 站立
        /// </summary>
        Standing,
        /// <summary>
        /// 範圍隨意活動
        /// </summary>
        AreaWalker,
        /// <summary>
        /// 目的性走動(播放彼此相聚的脚本)
        /// </summary>
        PurposefulWalker
    }
}
