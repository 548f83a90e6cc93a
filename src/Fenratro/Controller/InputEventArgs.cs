using UnityEngine;
using Newtonsoft.Json;

namespace Fenratro.Controller
{
    /// <summary>
    /// 輸入認可
    /// </summary>
    public class InputEventArgs : System.EventArgs
    {
        public string ID { get; set; }
        /// <summary>
        /// 輸入按鍵
        /// </summary>
        public Key Key { get; set; }
        /// <summary>
        /// Get key code from pressed key
        /// </summary>
        public KeyCode KeyCode { get; set; }
        /// <summary>
        /// 輸入設備
        /// </summary>
        [JsonIgnore]
        public InputType Type { get; set; }
        /// <summary>
        /// 輸入狀態
        /// </summary>
        [JsonIgnore]
        public bool Status { get; set; }
        /// <summary>
        /// Runtime state excluded from JSON. Only IsKeyHeld changes it, and only upward, so setting
        /// it back to 0 restores the first threshold.
        /// </summary>
        [JsonIgnore]
        public float HeldTime { get; set; }

        public bool IsKeyHeld(float time)
        {
            // The threshold is read before adding, so it is 1 only while HeldTime is 0. Calls of
            // 0.3 then 0.3 return false, then true (0.6 ≥ 0.5).
            float prerequisite = HeldTime == 0f ? 1f : 0.5f;
            HeldTime += time;
            return HeldTime >= prerequisite? true: false;
        }

    }
}
