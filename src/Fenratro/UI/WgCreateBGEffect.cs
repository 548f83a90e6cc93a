/*
 * Drives the creation screen's background: on Start it loops two light sweeps, and then runs the
 * intro. The intro grows and fades the entry effect, moves the buildings and plays a looping wind
 * sound; after 3 seconds it opens the center glow and the text box, which types the opening text.
 * When typing ends, a blinking continue prompt appears and onFinished fires; Finish fades the text
 * and raises onEnd after a Timer. FixedUpdate scrolls two clouds, and StartCenterEffect and
 * StopCenterEffect re-run the glow with sound between pages.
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
    /// <summary>
    /// 創角UI的背景動畫控制腳本
    /// </summary>
    public class WgCreateBGEffect : UIBlock
    {
        [SerializeField]
        private Image enterEffect;
        [SerializeField]
        private Image building1;
        [SerializeField]
        private Image building2;
        [SerializeField]
        private Image form;
        [SerializeField]
        private Text formText;
        [SerializeField]
        private Text continueText;

        [SerializeField]
        private Image cloudImage1;
        [SerializeField]
        private Image cloudImage2;
        [SerializeField]
        private Image leftLight;
        [SerializeField]
        private Image rightLight;
        [SerializeField]
        private AnimationCurve enterEffectCurve;
        [SerializeField]
        private CanvasGroup centerEffect;

        [SerializeField]
        private Vector3 cloudSpeed = new Vector3(0.3f, 0f, 0f);
        [SerializeField]
        private float leftEffectTime = 10f;
        [SerializeField]
        private float rightEffectTime = 6f;

        private StringTableController StringTable;

        private SoundEffect soundEffect1;
        private SoundEffect soundEffect2;
        public Action onFinished;
        public Action onEnd;

        protected override void Awake()
        {
            StringTable = new StringTableController();
            soundEffect1 = new SoundEffect("WindBlow");
            soundEffect2 = new SoundEffect("Title");
        }

        protected override void Start()
        {
            base.Start();

            form.gameObject.SetActive(false);
            SetLightEffect();
            OpeningStep1();
        }

        /// <summary>進入動畫</summary>
        private void OpeningStep1()
        {
            var seq1 = DOTween.Sequence();
            // When this 3-second sequence completes, the center glow and the text box start
            // together.
            seq1.SetAutoKill().OnComplete(() =>
            {
                OpeningStep2();
                OpeningStep3();
            });

            // The tweened value runs from the current x scale to 3 over 3 seconds, but the scale
            // applied is enterEffectCurve evaluated at that value, so the curve shapes the growth.
            seq1.Append(DOTween.To(() => enterEffect.transform.localScale.x,
                                    (t) => enterEffect.transform.localScale = Vector3.one * enterEffectCurve.Evaluate(t), 3, 3));
            seq1.Join(DOTween.ToAlpha(() => enterEffect.color,
                                    (c) => enterEffect.color = c, 0.2f, 3));
            seq1.Play();

            var seq2 = DOTween.Sequence();
            seq2.SetAutoKill();
            // Both tweens wait 1 second, then over 5 seconds scale the first building to 1.2 and
            // move it to y = 100; the position setter also zeroes x and z.
            seq2.Append(DOTween.To(() => building1.transform.localScale.x,
                                    (t) => building1.transform.localScale = Vector3.one * t, 1.2f, 5).SetDelay(1));
            seq2.Join(DOTween.To(() => building1.transform.localPosition.y,
                                    (t) => building1.transform.localPosition = Vector3.up * t, 100, 5).SetDelay(1));
            seq2.Play();

            soundEffect1.PlayRepeat();
        }

        /// <summary>中央動畫</summary>
        private void OpeningStep2()
        {
            var seq1 = DOTween.Sequence();
            seq1.SetAutoKill();

            seq1.Append(DOTween.To(() => centerEffect.transform.localScale.x,
                                    (t) => centerEffect.transform.localScale = Vector3.one * t, 1.2f, 3));
            seq1.Join(DOTween.To(() => centerEffect.alpha,
                                    (t) => centerEffect.alpha = t, 1, 3));
            seq1.Play();
        }

        /// <summary>中央動畫收尾</summary>
        private void OpeningStep2_2()
        {
            var seq1 = DOTween.Sequence();
            // After growing to 2 and fading out over 2 seconds, the glow snaps to 0.8 scale, so
            // the next OpeningStep2 grows it from 0.8 back to 1.2.
            seq1.SetAutoKill().OnComplete(() =>
            {
                centerEffect.transform.localScale = Vector3.one * 0.8f;
            });

            seq1.Append(DOTween.To(() => centerEffect.transform.localScale.x,
                                    (t) => centerEffect.transform.localScale = Vector3.one * t, 2f , 2f));
            seq1.Join(DOTween.To(() => centerEffect.alpha,
                                    (t) => centerEffect.alpha = t, 0, 2));
            seq1.Play();
        }

        /// <summary>對話框動畫</summary>
        private void OpeningStep3()
        {
            form.gameObject.SetActive(true);
            var seq1 = DOTween.Sequence();
            // The typewriter coroutine starts only after the box has scaled to full size in 0.5
            // seconds.
            seq1.SetAutoKill().OnComplete(() =>
            {
                StartCoroutine(ShowOpeningText());
            });

            seq1.Append(DOTween.To(() => form.transform.localScale.x,
                                    (t) => form.transform.localScale = Vector3.one * t, 1f, 0.5f));
            seq1.Play();
        }

        private IEnumerator ShowOpeningText()
        {
            bool isCompleted = false;
            int charIndex = 0;
            formText.text = string.Empty;
            var openingText = StringTable["UICreateEnterText"];
            // "<br>" tags become real line breaks before typing, so each counts as one character.
            openingText = openingText.Replace("<br>", "\n");

            foreach (var a in openingText)
            {
                formText.text += a;
                var index = charIndex++;
                // A backslash is added without a pause, so it costs no typing time.
                if (a == '\\') continue;
                // Every other character adds 0.1 seconds, so a 30-character text takes about 3
                // seconds.
                yield return new WaitForSeconds(0.1f);

                // After the last character's pause, charIndex equals the length, so the prompt is
                // shown with an endless 1-second yo-yo fade and onFinished is raised.
                if (charIndex >= openingText.Length)
                {
                    isCompleted = true;
                }
                if (isCompleted)
                {
                    continueText.text = StringTable["UICreateClickToContinue"];
                    continueText.gameObject.SetActive(true);

                    continueText.DOFade(1f, 1f).SetLoops(-1, LoopType.Yoyo);
                    onFinished?.Invoke();
                }
            }
        }

        private void FixedUpdate()
        {
            //雲移動
            cloudImage1.transform.Translate(cloudSpeed);
            cloudImage2.transform.Translate(cloudSpeed);

            // Past x = 1000 a cloud jumps back to -1000 with y and z at 0, so the two clouds loop
            // across the screen.
            if (cloudImage1.transform.localPosition.x >= 1000)
            {
                cloudImage1.transform.localPosition = Vector3.left * 1000;
            }
            if (cloudImage2.transform.localPosition.x >= 1000)
            {
                cloudImage2.transform.localPosition = Vector3.left * 1000;
            }
        }

        /// <summary>
        /// 光影流動
        /// </summary>
        private void SetLightEffect()
        {
            var seq1 = DOTween.Sequence();
            // Infinite loops restart from the start values, so each light sweeps, restarts, and
            // repeats.
            seq1.SetLoops(-1);
            // Over leftEffectTime, 10 seconds by default, the left light moves to x = -800 and
            // scales to 2 while its alpha goes to 0.5 in the first half and to 0.1 in the second.
            var l1 = leftLight.transform.DOLocalMoveX(-800f, leftEffectTime);
            var l2 = leftLight.transform.DOScale(2, leftEffectTime);
            var l3 = DOTween.Sequence(); 
            var l3_1 = leftLight.DOFade(0.5f, leftEffectTime * 0.5f);
            var l3_2 = leftLight.DOFade(0.1f, leftEffectTime * 0.5f);
            l3.Append(l3_1).Append(l3_2);
                
            seq1.Append(l1)
                .Join(l2)
                .Join(l3);
            seq1.Play();

            var seq2 = DOTween.Sequence();
            seq2.SetLoops(-1);
            // The right light does the same over rightEffectTime, 6 seconds by default, moving to
            // x = 1060 and scaling to 1.5.
            var r1 = rightLight.transform.DOLocalMoveX(1060, rightEffectTime);
            var r2 = rightLight.transform.DOScale(1.5f, rightEffectTime);
            var r3 = DOTween.Sequence();
            var r3_1 = rightLight.DOFade(0.5f, rightEffectTime * 0.5f);
            var r3_2 = rightLight.DOFade(0.1f, rightEffectTime * 0.5f);
            r3.Append(r3_1).Append(r3_2);

            seq2.Append(r1)
                .Join(r2)
                .Join(r3);
            seq2.Play();
        }

        /// <summary>開始遊戲</summary>
        public void Finish()
        {
            var seq1 = DOTween.Sequence();
            seq1.SetAutoKill().OnComplete(() =>
            {
                // The continue prompt's looping fade is paused before it is hidden, and the text
                // is cleared and set back to opaque white so it starts clean if shown again.
                continueText.DOPause();
                continueText.gameObject.SetActive(false);

                formText.text = string.Empty;
                formText.color = Color.white;
                formText.gameObject.SetActive(false);
                // A Timer built with 1 raises onEnd, which the creation screen uses to open the
                // questionnaire.
                Timer t = new Timer(1, () =>
                {
                    onEnd?.Invoke();
                });
                t.Start();
            });

            // Only alpha is tweened, to 0 over 0.5 seconds; the color is forced to white while it
            // fades.
            seq1.Append(DOTween.To(() => formText.color.a,
                                    (t) => formText.color = new Color(1, 1, 1, t), 0f, 0.5f));
            seq1.Play();
        }

        public void StartCenterEffect()
        {
            OpeningStep2();
            soundEffect1.PlayRepeat();
        }

        public void StopCenterEffect()
        {
            // The glow shrinks and fades out, the looping wind stops, and the Title sound plays
            // once, the reverse of StartCenterEffect.
            OpeningStep2_2();
            soundEffect1.Stop();
            soundEffect2.PlayOnce();
        }
    }
}
