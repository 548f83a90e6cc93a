/*
 * Readout for the rest screen that shows the current hour, both as a named hour from ChineseTime
 * and as HH:MM, and the hours of rest planned. NowTime is the current hour and RestTime the offset
 * from it. UpdateNow refreshes the clock and counts the rest down by one.
 */
using Fenratro.Features;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgRestTimeDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text nowTimeTitle;

        [SerializeField]
        [DisplayName("現在時間(時辰)")]
        private Text nowTimeText;

        [SerializeField]
        [DisplayName("現在時間(數字)")]
        private Text nowTimeNumberText;

        [SerializeField]
        private Text restTimetitle;

        [SerializeField]
        [DisplayName("休息時間")]
        private Text restTimeText;

        [SerializeField]
        private Text restTimeUnit;

        public int NowTime
        {
            get { return nowTime; }
            set { nowTime = value; }
        }

        public int RestTime
        {
            get { return restTime; }
            set
            {
                //* 主體是現在時間，將所選的時間指定為現在時間加上或減去一個單位時間
                if (value >= 24)
                    value %= 24;
                restTime = value - nowTime;
                if (restTime < 0)
                    restTime += 24;
            }
        }
        public Func<string, string> getStringTable = null;
        private int nowTime = 0;
        private int restTime = 0;

        public void Initialized(int now)
        {
            nowTime = now;

            nowTimeText.text = ChineseTime.GetHour(nowTime);
            // Minutes come from the game clock, so hour 7 and minute 5 show as 07:05.
            nowTimeNumberText.text = now.ToString("00") + ":" + Game.Time.CurrentTime.Minute.ToString("00");
            restTimeText.text = restTime.ToString();
            nowTimeTitle.text = getStringTable?.Invoke("UIRestTimeTitle");
            restTimetitle.text = getStringTable?.Invoke("UIRestRestTitle");
            restTimeUnit.text = getStringTable?.Invoke("UIRestRestUnit");
        }

        private void Awake()
        {
            nowTime = 0;
            restTime = 0;
        }

        public void ResetRestTime()
        {
            // Writes the field directly, since the setter would read 0 as a target hour.
            restTime = 0;
            UpdateRest();
        }

        public void UpdateNow()
        {
            nowTime = Game.Time.CurrentTime.Hour;
            nowTimeText.text = ChineseTime.GetHour(nowTime);
            nowTimeNumberText.text = nowTime.ToString("00") + ":" + Game.Time.CurrentTime.Minute.ToString("00");
            // Counts the remaining rest down by one per call.
            restTime--;
            UpdateRest();
        }

        public void UpdateRest()
        {
            restTimeText.text = restTime.ToString();
        }
    }
}
