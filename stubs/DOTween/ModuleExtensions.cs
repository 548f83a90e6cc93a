// Stand-in for DOTween's modules (DG.Tweening: UI, audio-less): DO... shortcuts on UI graphics, images, canvas groups and lights.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ModuleExtensions
	{
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return ShortcutExtensions.Colour(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
		}

		public static Tweener DOIntensity(this Light target, float endValue, float duration)
		{
			return ShortcutExtensions.Float(target, () => target.intensity, i => target.intensity = i, endValue, duration);
		}
	}
}
