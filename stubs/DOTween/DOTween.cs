// Stand-in for DOTween (DG.Tweening): tweens and sequences that interpolate over the frame loop's time and fire their callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, OutQuad }

	public enum LoopType { Restart, Yoyo, Incremental }

	public enum RotateMode { Fast }

	public static class DOTween
	{
		static readonly List<Tween> active = new List<Tween>();
		static DOTweenComponent runner;

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Register(new TweenerCore<float, float, FloatOptions>(() => getter(), (a, b, t) => setter(Mathf.LerpUnclamped(a, b, t)), endValue, duration));
		}

		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			return Register(new TweenerCore<int, int, NoOptions>(() => getter(), (a, b, t) => setter((int)Math.Round(a + (b - a) * t)), endValue, duration));
		}

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Register(new TweenerCore<float, float, FloatOptions>(() => getter().a, (a, b, t) =>
			{
				var c = getter();
				c.a = Mathf.LerpUnclamped(a, b, t);
				setter(c);
			}, endValue, duration));
		}

		public static Sequence Sequence() { return Register(new Sequence()); }

		internal static T Register<T>(T tween) where T : Tween
		{
			if (!runner)
			{
				active.Clear();
				var go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<DOTweenComponent>();
			}
			active.Add(tween);
			return tween;
		}

		internal static void Unregister(Tween tween) { active.Remove(tween); }

		internal static void Advance(float deltaTime)
		{
			foreach (var tween in active.ToArray())
				if (tween.Advance(deltaTime))
					active.Remove(tween);
		}

		internal static IEnumerable<Tween> ByTarget(object target) { return active.FindAll(t => ReferenceEquals(t.target, target)); }
	}

	public abstract class Tween
	{
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal float delay;
		internal Ease ease = Ease.OutQuad;
		internal bool autoKill = true, playing = true, started, completed, killed;
		internal float elapsed, waited;
		internal object target;
		internal Sequence owner;
		internal TweenCallback onStart, onUpdate, onComplete;

		internal float LoopsDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		// Places the tween at a time (loops included, delay excluded) and applies its value.
		internal void Goto(float position, bool withCallbacks = true)
		{
			if (!started)
			{
				started = true;
				Startup();
				if (withCallbacks)
					onStart?.Invoke();
			}
			position = Math.Max(0f, Math.Min(position, LoopsDuration));
			int loop = 0;
			float t = 1f;
			if (duration > 0f && !float.IsPositiveInfinity(position))
			{
				loop = (int)(position / duration);
				t = (position - loop * duration) / duration;
				if (loops >= 0 && loop >= loops)
				{
					loop = loops - 1;
					t = 1f;
				}
			}
			else if (loops > 0)
				loop = loops - 1;
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
				t = 1f - t;
			Apply(loopType == LoopType.Incremental ? loop : 0, Evaluate(t));
			if (withCallbacks)
				onUpdate?.Invoke();
			if (position >= LoopsDuration && !completed)
			{
				completed = true;
				if (withCallbacks)
					onComplete?.Invoke();
			}
		}

		float Evaluate(float t) { return ease == Ease.Linear ? t : -t * (t - 2f); }

		internal virtual void Startup() { }

		internal abstract void Apply(int increments, float t);

		internal virtual void Rewind()
		{
			if (started)
				Goto(0f, false);
			elapsed = waited = 0f;
			completed = false;
		}

		// Moves by one frame; true when the tween is done and leaves the update list.
		internal bool Advance(float deltaTime)
		{
			if (killed)
				return true;
			if (!playing || completed)
				return false;
			if (target is UnityEngine.Object o && !o)
			{
				killed = true;
				return true;
			}
			if (waited < delay)
			{
				waited += deltaTime;
				if (waited < delay)
					return false;
				deltaTime = waited - delay;
			}
			elapsed += deltaTime;
			Goto(elapsed);
			if (completed && autoKill)
				killed = true;
			return killed;
		}
	}

	public abstract class Tweener : Tween
	{
	}

	public sealed class Sequence : Tween
	{
		readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
		float lastStart, lastPosition;

		internal Sequence() { ease = Ease.Linear; }

		internal Sequence Place(float start, Tween tween)
		{
			DOTween.Unregister(tween);
			tween.owner = this;
			items.Add((start, tween));
			items.Sort((a, b) => a.start.CompareTo(b.start));
			lastStart = start;
			duration = Math.Max(duration, start + tween.delay + (tween.loops < 0 ? tween.duration : tween.LoopsDuration));
			return this;
		}

		internal void Interval(float interval)
		{
			lastStart = duration;
			duration += interval;
		}

		internal float End { get { return duration; } }

		internal float LastStart { get { return lastStart; } }

		internal override void Apply(int increments, float t)
		{
			float position = t * duration;
			if (position < lastPosition)
				for (int i = items.Count - 1; i >= 0; i--)
					if (position < items[i].start + items[i].tween.delay + items[i].tween.duration * Math.Max(1, items[i].tween.loops))
						items[i].tween.Rewind();
			lastPosition = position;
			foreach (var (start, tween) in items)
			{
				float local = position - start - tween.delay;
				if (local < 0f || tween.completed || tween.killed)
					continue;
				tween.Goto(tween.loops < 0 ? Math.Min(local, tween.duration) : local);
			}
		}

		internal override void Rewind()
		{
			for (int i = items.Count - 1; i >= 0; i--)
				items[i].tween.Rewind();
			lastPosition = 0f;
			elapsed = waited = 0f;
			completed = false;
		}
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		readonly Func<T2> capture;
		readonly Action<T2, T2, float> apply;
		T2 startValue;
		readonly T2 endValue;

		// capture reads the value when the tween starts; apply sets the value between start and end (t may pass 1 for incremental loops).
		internal TweenerCore(Func<T2> capture, Action<T2, T2, float> apply, T2 endValue, float duration)
		{
			this.capture = capture;
			this.apply = apply;
			this.endValue = endValue;
			this.duration = duration;
		}

		internal override void Startup() { startValue = capture(); }

		internal override void Apply(int increments, float t) { apply(startValue, endValue, increments + t); }
	}

	// Drives every tween from the frame loop: a hidden object's Update.
	internal sealed class DOTweenComponent : MonoBehaviour
	{
		void Update() { DOTween.Advance(Time.deltaTime); }
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions { }

	public struct NoOptions { }
}
