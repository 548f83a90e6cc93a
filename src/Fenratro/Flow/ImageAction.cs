
/*
 * Displays an image through Game.UI.ShowImage and completes either after a fixed delay or when the
 * player closes it, depending on isDelay.
 */
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

using Fenratro.UI;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    [Description("排程/置入圖片")]
    public class ImageAction : RunnableAction
    {
        [InputField("顯示圖片的路徑(從上一個欄位自動擷取)")]
        public string spritePath;
        [InputField("等待秒數 (只有上面[設定秒數]打勾才需要理它)")]
        public float delay = 3f;
        [InputField("True: 全螢幕顯示(不等比例縮放) / False: 依圖片大小顯示在正中央")]
        public bool fullScreen;
        [InputField("True: 設定秒數 / False: 等玩家按確定")]
        public bool isDelay;

        [JsonIgnore]
        Fenratro.Utility.Timer timer;
        [JsonIgnore]
        UIImage uiImage;
        [JsonIgnore]
        private Image imageObject;
        [JsonIgnore]
        private Sprite spriteObject;


        /// <summary>
        /// Pause and Resume only act on the timer, so in confirm mode they have no effect.
        /// </summary>
        public override void Pause()
        {
            timer?.Pause();
        }

        public override void Resume()
        {
            timer?.Resume();
        }

        public override bool GetValue()
        {
            Start();
            // Opens the image and returns without waiting for it to close.
            return base.GetValue();

        }

        public override void Start()
        {
            uiImage = Game.UI.ShowImage(spritePath, fullScreen, isDelay);
            // In timed mode the Timer calls the overriding OnComplete, which closes the image
            // first. In confirm mode the close event calls base.OnComplete directly, because the
            // image is already closed by then.
            if (isDelay)
            {
                timer = new Fenratro.Utility.Timer(delay, OnComplete);
                timer.Start();
            }
            else
            {
                uiImage.OnClosed += base.OnComplete;
            }
        }

        public override void Stop()
        {
            timer?.Stop();
        }

        public override void OnComplete()
        {
            uiImage.Close();
            base.OnComplete();
        }
    }
}
