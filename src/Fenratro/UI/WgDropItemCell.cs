/*
 * Shows one drop entry with its icon, name and count, and plays its entrance animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgDropItemCell : UIWidget
    {
        [SerializeField]
        private RectTransform tweenPanel;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private Image image;

        [SerializeField]
        private Text label;

        [SerializeField]
        private Text count;

        public void SetData(Sprite sprite, string name, int amount)
        {
            image.sprite = sprite;
            label.text = name;
            // An amount of 1 hides the count; any other amount is shown as, e.g., "x 5".
            if (amount == 1)
            {
                count.gameObject.SetActive(false);
                return;
            }
            count.text = "x " + amount;
        }

        public Tween PlayTween(float offsetX = 20f, float duration = 0.2f)
        {
            // The panel is pushed offsetX to the right and made transparent, then fades in while
            // moving back to x = 0, so its resting position is taken to be zero.
            tweenPanel.anchoredPosition = tweenPanel.anchoredPosition + Vector2.right * offsetX;
            canvasGroup.alpha = 0f;
            return DOTween.Sequence()
                .Join(canvasGroup.DOFade(1f, duration))
                .Join(tweenPanel.DOAnchorPosX(0f, duration));
        }
    }
}
