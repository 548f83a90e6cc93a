/*
 * Turns the game clock into day and night events. Start fires onDay when the current hour lies in
 * [dayTime, nightTime) and onNight otherwise. On each Game.Time.OnHour tick, onDay fires only at
 * exactly dayTime and onNight only at exactly nightTime. Awake subscribes to the tick and
 * OnDestroy unsubscribes.
 */
using Fenratro;
using Fenratro.Events;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("遊戲時間")]
    public class GameTime : MonoBehaviour
    {
        [Argument("白天時間(6時)")] public int dayTime = -1;
        [Argument("晚上時間(20時)")] public int nightTime = -1;
        
        [Output("白天")]  public VoidEvent onDay;
        [Output("晚上")]  public VoidEvent onNight;

        private void Awake()
        {
            Game.Time.OnHour += Time_OnHour;
            // A value of -1 means unset and falls back to 6 or 20. With those defaults, Start
            // fires onDay at hour 19 and onNight at hour 20 or hour 3.
            if (dayTime == -1)
            {
                dayTime = 6;
            }

            if (nightTime == -1)
            {
                nightTime = 20;
            }
        }

        public void Start()
        {
            var currentTime = Game.Time.CurrentTime;
            if (currentTime.Hour >= dayTime && currentTime.Hour < nightTime)
            {
                onDay?.Invoke();
            }
            else
            {
                onNight?.Invoke();
            }
        }

        private void OnDestroy()
        {
            Game.Time.OnHour -= Time_OnHour;
        }

        private void Time_OnHour()
        {
            var currentTime = Game.Time.CurrentTime;
            if (currentTime.Hour == dayTime)
            {
                onDay?.Invoke();
            }
            else if (currentTime.Hour == nightTime)
            {
                onNight?.Invoke();
            }
        }
    }
}
