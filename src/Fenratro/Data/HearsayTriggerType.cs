using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// 小道消息觸發時機
    /// </summary>
    public enum HearsayTriggerType
    {
        /// <summary>
        /// 上午
        /// </summary>
        [DisplayName("早上(8點)")]
        OnMorning,

        /// <summary>
        /// 晚上
        /// </summary>
        [DisplayName("晚上(8點)")]
        OnNight
    }
}
