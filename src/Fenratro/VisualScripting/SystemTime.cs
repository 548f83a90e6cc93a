/*
 * Each frame sends Time.time multiplied by the serialized factor through onTime; for example, 10
 * seconds with factor 0.5 sends 5.
 */
using UnityEngine;
using Fenratro.Events;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("系統時間")]
    public class SystemTime : MonoBehaviour
    {
        [Output("時間輸出")] public FloatEvent onTime;
        [SerializeField] private float factor = 1f;

        private void Update()
        {
            if (onTime != null)
            {
                onTime.Invoke(Time.time * factor);
            }
        }
    }
}
