// Stand-in for DOTween (DG.Tweening): settings, control and sequence building of tweens.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }

		public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, LoopType.Restart); }

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

		public static Sequence Append(this Sequence s, Tween t) { return s.Place(s.End, t); }

		public static Sequence Join(this Sequence s, Tween t) { return s.Place(s.LastStart, t); }

		public static Sequence AppendInterval(this Sequence s, float interval) { s.Interval(interval); return s; }
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween { if (t.owner == null) t.playing = true; return t; }

		public static T Pause<T>(this T t) where T : Tween { if (t.owner == null) t.playing = false; return t; }

		public static void Restart(this Tween t)
		{
			if (t.killed || t.owner != null)
				return;
			t.Rewind();
			t.playing = true;
		}

		public static void Complete(this Tween t) { t.Complete(true); }

		// Goes to the end (not with infinite loops); an auto-kill tween is killed.
		public static void Complete(this Tween t, bool withCallbacks)
		{
			if (t.killed || t.owner != null || t.completed || t.loops < 0)
				return;
			t.Goto(t.LoopsDuration, withCallbacks);
			if (t.autoKill)
				t.Kill();
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t.killed)
				return;
			if (complete)
				t.Complete();
			t.killed = true;
			DOTween.Unregister(t);
		}

		public static bool IsComplete(this Tween t) { return t.completed; }

		public static bool IsPlaying(this Tween t) { return !t.killed && t.playing && !t.completed; }
	}
}
