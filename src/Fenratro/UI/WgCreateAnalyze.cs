/*
 * Animates the analysis page: it scales in over half a second, resets progress to 0, then raises
 * it by random steps until it reaches 100. Each new value goes to OnValueChanged; the owning
 * screen calls ResetValue again after onAnalyzeCompleted.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public partial class WgCreateAnalyze : UIBlock
    {
        [SerializeField]
        private Text title;
        [SerializeField]
        private Text progressValue;

        private StringTableController StringTable;
        private int progress;

        public Action onAnalyzeCompleted;

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
        }

        protected override void Start()
        {
            base.Start();
            title.text = StringTable["UICreateAnalyzeTitle"];
        }

        public override void Show()
        {
            base.Show();

            transform.localScale = Vector3.zero;
            // Scale starts at zero and grows to full size over 0.5 seconds.
            transform.DOScale(1f, 0.5f);
            ResetValue();

            StartCoroutine(Analyzing());
        }

        private IEnumerator Analyzing()
        {
            progress = 0;
            System.Random rd = new System.Random();
            while (progress < 100)
            {
                // Next(5, 10) yields 5 to 9, so reaching 100 takes 12 to 20 steps of 0.2 seconds,
                // about 2.4 to 4 seconds; the last step is clamped, e.g. 96 + 8 shows 100.
                int change = rd.Next(5, 10);
                progress += change;
                if (progress > 100)
                {
                    progress = 100;
                }
                OnValueChanged(progress);
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>初始化進度數值</summary>
        public void ResetValue()
        {
            progress = 0;
            OnValueChanged(progress);
        }
    }
}
