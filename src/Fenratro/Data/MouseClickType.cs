/*
 * Interaction kinds that a mouse click can trigger, each with a Chinese display name. Value 1 is
 * unused, so the numbering jumps from None 0 to NpcTalk 2.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum MouseClickType
    {
        [DisplayName("不互動")] None = 0,
        [DisplayName("交談")] NpcTalk = 2,
        [DisplayName("拾取")] Pick = 3,
        [DisplayName("挖掘")] Dig = 4,
        [DisplayName("採摘")] Collect = 5,
        [DisplayName("捕抓")] Catch = 6,
        [DisplayName("偷竊")] Steal = 7,
        [DisplayName("襲擊")] Attack = 8,
        [DisplayName("調查")] Survey = 9,

        [DisplayName("獵捕")] Poaching = 10,
        [DisplayName("暗捕")] Capture = 11
    }
}
