/*
 * Loading form with animated text and a pulsing, turning image. Show pushes the form onto the
 * injected InputManager and Close pops it before the base close. Start begins both effects. A
 * coroutine adds a dot every half second and restores the saved text after three dots. An async
 * loop waits through AsyncTools and then plays a DOTween sequence whose completion starts it again
 * while Game.UI.Get finds a UIMask.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Utility;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UILoading : UIForm
    {
        [SerializeField]
        private Image loadingImage;
        [SerializeField]
        private Text loadingText;

        /// <summary>
        /// Counts the dots in the cycle from 1 to 4; PlayLoadingEffect sets it back to 1.
        /// </summary>
        private int step = 1;

        StringTableController StringTable;
        [Ninject.Inject]
        public InputManager Input { private get; set; }

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
        }

        protected override void Start()
        {
            base.Start();
            PlayLoadingEffect();
        }
        public override void Show()
        {
            base.Show();
            Input.Push(this);
        }
        public override void Close()
        {
            Input.Pop(this);
            base.Close();
        }

        /// <summary>
        /// Holds the raw text given to SetText. The dot cycle restores this value, not the
        /// "Loading" string shown when the text was null or empty.
        /// </summary>
        private string displayedText;
        public void SetText(string text)
        {
            displayedText = text;
            loadingText.text = text.IsNullOrEmpty() ? StringTable["Loading"] : text;
        }

        public void PlayLoadingEffect()
        {
            // The text cycle only starts when a label is assigned; the image effect always runs.
            if (loadingText != null)
            {
                step = 1;
                StartCoroutine(PlayTextEffect());
            }
            PlayEffect();
        }

        public async void PlayEffect()
        {
            await AsyncTools.GetAwaiter(1);

            // Auto-kill frees each sequence when it finishes, and each loop builds a new one.
            var seq = DOTween.Sequence().SetAutoKill(true).OnComplete(() =>
            {
                // 用UIMask來當作UILoading的循環
                if (Game.UI.Get<UIMask>())
                    PlayEffect();
            });
            var tween01 = loadingImage.transform.DOScale(0.7f, 0.2f);
            var tween02 = loadingImage.transform.DOScale(1f, 0.3f);
            // Target angles come from the current rotation when the sequence is built, so each
            // loop turns the image 45 degrees and then 90 degrees past where the last loop
            // stopped.
            var angle01 = loadingImage.transform.localEulerAngles - new Vector3(0f, 0f, 45f);
            var tween03 = loadingImage.transform.DORotate(angle01, 0.2f);
            var angle02 = loadingImage.transform.localEulerAngles - new Vector3(0f, 0f, 90f);
            var tween04 = loadingImage.transform.DORotate(angle02, 0.3f);
            // Each half shrinks to 0.7 in 0.2 s while turning, then scales back to 1 in 0.3 s, so
            // one loop lasts 0.5 s.
            seq.Append(tween01).Join(tween03)
                .Append(tween02).Join(tween04);
            seq.Play();
        }
        IEnumerator PlayTextEffect()
        {
            yield return new WaitForSeconds(0.5f);
            // With saved text "Loading", the ticks give "Loading.", "Loading..", "Loading...", and
            // the fourth tick resets to "Loading".
            if (step == 4)
            {
                loadingText.text = displayedText;
                step = 1;
            }
            else
            {
                loadingText.text += ".";
                step++;
            }

            // Each tick starts a new coroutine, so the cycle runs until this component's
            // coroutines stop.
            StartCoroutine(PlayTextEffect());
        }

    }
}
