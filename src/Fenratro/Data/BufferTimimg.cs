/*
 * Three buffer timings numbered 0 to 2, so a default value is None, the permanent one.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum BufferTimimg
    {
        /// <summary>永久</summary>
        [DisplayName("常駐")]
        None,
        /// <summary>次數結束</summary>
        [DisplayName("次數持續")]
        Continued,
        /// <summary>每次事件</summary>
        [DisplayName("每次事件")]
        EveryTime
    }
}
