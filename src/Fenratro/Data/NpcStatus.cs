/*
 * NPC states numbered 0 to 3, each with a Chinese display name.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum NpcStatus
    {
        [DisplayName("一般")] Normal = 0,
        [DisplayName("忙碌")] Busy = 1,
        [DisplayName("睡覺")] Sleeping = 2,
        [DisplayName("死亡")] Dead = 3
    }
}
