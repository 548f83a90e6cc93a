/*
 * Movement patterns, each with a Chinese display name, covering ordered loops, a reversed return,
 * and random walks around one point or many points.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum MoveType
    {
        /// <summary>
        /// 不走
        /// </summary>
        [DisplayName("不走")] None = 0,

        [DisplayName("照順序走(回到第一個)")] OrderLoop = 1,
        [DisplayName("照順序走(倒序回去)")] Reverse = 2,
        [DisplayName("一個點範圍內隨機亂走")] OnePointRandom = 3,
        [DisplayName("很多個點隨便挑")] RandomWalk = 4
    }
}
