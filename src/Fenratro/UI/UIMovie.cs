/*
 * Fades the movie text over a fixed duration. Show starts a timer and stops all background music.
 * Update maps elapsed time over time through animCurve to the text's alpha. Once time is reached,
 * the form hides and fires OnFinish.
 */
using Fenratro.Audio;
using Ninject;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Fenratro.UI
{
    public class UIMovie:UIForm
    {
        public Text text; // 主影片文字區塊
        public float time = 2f; // 影片時間
        public AnimationCurve animCurve;

        public Action OnFinish;

        [Inject]
        public IAudioManager Audio { private get; set; }

        private bool _start;
        private float _count;

        public override void Show()
        {
            base.Show();
            _start = true;
            _count = 0f;
            Audio.StopAllBGM();
        }

        public override void Hide()
        {
            base.Hide();
            OnFinish?.Invoke();
        }

        public void Update()
        {
            if (_start)
            {
                _count += Time.deltaTime;
                // With time 2 and 1 second elapsed, the curve is sampled at 0.5.
                float process = animCurve.Evaluate(_count / time);
                text.color = new Color(1f, 1f, 1f, process);

                if (_count >= time)
                {
                    _start = false;
                    Hide();
                }
            }
        }
    }

}
