/*
 * Named values 0 to 4; the names only spell out each number.
 */
using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>同時生效立刻生效效果的狀態排序</summary>
    public enum BufferOrder
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4
    }
}
