/*
 * Shows a text notice that fades its CanvasGroup in on Show and, when hidden, waits showTime
 * before fading out and only then runs the base hide.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Fenratro.UI
{
    public class UINotice : UIForm
    {
        public float showTime = 2f;
        public float fadeInTime = 0.1f;
        public float fadeOutTime = 0.3f;

        public Text text;

        private Image image;

        protected override void Start()
        {
            image = GetComponent<Image>();
        }

        public override void Show()
        {
            base.Show();

            // The fade starts after base.Show and raises alpha to 1 over fadeInTime, 0.1 s by
            // default.
            GetComponent<CanvasGroup>().DOFade(1, fadeInTime);
        }

        public override void Hide()
        {
            FadeOut();
        }

        public void SetContent(string content)
        {
            text.text = content;
        }

        private void FadeOut()
        {
            var cg = GetComponent<CanvasGroup>();
            // With the default values, the fade-out starts 2 s after Hide and lasts 0.3 s, so
            // base.Hide runs about 2.3 s after Hide is called.
            cg.DOFade(0, fadeOutTime).SetDelay(showTime)
                .OnComplete(() =>
                {
                    base.Hide();
                });
        }
    }
}
