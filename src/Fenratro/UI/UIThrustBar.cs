/*
 * Fades a two-image thrust bar in and out with DOTween and sets how full it is. Show and Hide each
 * start a new pair of fade tweens on the background and foreground images, and first kill the old
 * pair if the background fade has not finished. Only one pair of fades is then animating alpha at
 * a time, and a quick Show after Hide starts from whatever alpha the images have reached.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class UIThrustBar : UIForm
	{
		[Header("Thrust Bar")]
		[SerializeField]
		private Image foreground;

		[SerializeField]
		private Image background;

		[SerializeField]
		private float fadeInTime = 0.1f;

		[SerializeField]
		private float fadeOutTime = 0.5f;

		[SerializeField]
		private float visibleAlphaValue = 0.7f;

		[SerializeField]
		private Gradient backgroundColor;

		[SerializeField]
		private Gradient foregroundColor;

		private Tweener backgroundTweener;
		private Tweener foregroundTweener;

		public void UpdateValue(float value)
		{
			// The value goes straight into Image.fillAmount, whose range is 0 to 1.
			foreground.fillAmount = value;
		}

		public override void Show()
		{
			// Only the background tween's completion is checked. Both tweens are started together
			// with the same duration, so the foreground one is taken to be in the same state.
			if (backgroundTweener != null && !backgroundTweener.IsComplete())
			{
				backgroundTweener.Kill();
				foregroundTweener.Kill();
			}
	
			backgroundTweener = background.DOFade(visibleAlphaValue, fadeInTime);
			foregroundTweener = foreground.DOFade(visibleAlphaValue, fadeInTime);
		}

		public override void Hide()
		{
			if (backgroundTweener != null && !backgroundTweener.IsComplete())
			{
				backgroundTweener.Kill();
				foregroundTweener.Kill();
			}

			backgroundTweener = background.DOFade(0, fadeOutTime);
			foregroundTweener = foreground.DOFade(0, fadeOutTime);
		}
	}
}
