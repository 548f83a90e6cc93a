// Stand-in for DOTween (DG.Tweening): the DO... shortcuts on transforms and components.
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		internal static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			var t = DOTween.To(getter, setter, endValue, duration);
			t.target = target;
			return t;
		}

		internal static Tweener Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			var t = DOTween.Register(new TweenerCore<Vector3, Vector3, NoOptions>(() => getter(), (a, b, k) => setter(Vector3.LerpUnclamped(a, b, k)), endValue, duration));
			t.target = target;
			return t;
		}

		internal static Tweener Colour(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			var t = DOTween.Register(new TweenerCore<Color, Color, NoOptions>(() => getter(), (a, b, k) => setter(Color.LerpUnclamped(a, b, k)), endValue, duration));
			t.target = target;
			return t;
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.position, v => target.position = v, endValue, duration);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(new Vector3(endValue, endValue, endValue), duration); }

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return Float(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);
		}

		// Fast: each angle takes the shortest way.
		static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration)
		{
			var t = DOTween.Register(new TweenerCore<Vector3, Vector3, NoOptions>(() => local ? target.localEulerAngles : target.eulerAngles, (a, b, k) =>
			{
				var to = new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x), a.y + Mathf.DeltaAngle(a.y, b.y), a.z + Mathf.DeltaAngle(a.z, b.z));
				var e = Vector3.LerpUnclamped(a, to, k);
				if (local)
					target.localEulerAngles = e;
				else
					target.eulerAngles = e;
			}, endValue, duration));
			t.target = target;
			return t;
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(target, false, endValue, duration); }

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotate(target, true, endValue, duration); }

		// Shakes the local position around where it started, vibrato shakes a second, weaker towards the end with fadeOut; ends where it started.
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			Vector3 offset = Vector3.zero;
			int step = -1;
			var t = DOTween.Register(new TweenerCore<Vector3, Vector3, NoOptions>(() => target.localPosition, (a, b, k) =>
			{
				int s = (int)(k * vibrato * duration);
				if (k >= 1f)
					offset = Vector3.zero;
				else if (s != step)
				{
					step = s;
					offset = Random.insideUnitSphere * strength * (fadeOut ? 1f - k : 1f);
				}
				var p = a + offset;
				target.localPosition = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
			}, Vector3.zero, duration));
			t.target = target;
			t.ease = Ease.Linear;
			return t;
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Float(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			var tweens = DOTween.ByTarget(target).ToList();
			tweens.ForEach(t => t.Kill(complete));
			return tweens.Count;
		}

		public static int DOPause(this Component target)
		{
			var tweens = DOTween.ByTarget(target).ToList();
			tweens.ForEach(t => t.Pause());
			return tweens.Count;
		}

		public static int DOPlay(this Component target)
		{
			var tweens = DOTween.ByTarget(target).ToList();
			tweens.ForEach(t => t.Play());
			return tweens.Count;
		}
	}
}
