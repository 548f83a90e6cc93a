// Stand-in for Unity (UnityEngine): the frame loop that the host steps, and Time, which it advances by a fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// One frame: pending Starts, FixedUpdate (as often as fixed time allows), Update, awaited continuations,
	// coroutines and invokes, LateUpdate, end-of-frame coroutines, then the destroys that came due.
	public static class PlayerLoop
	{
		public const float FrameStep = 1f / 30f;

		internal enum Phase { Update, Fixed, EndOfFrame }

		internal sealed class Invocation
		{
			internal readonly MonoBehaviour target;
			internal readonly string method;
			internal float due;
			internal readonly float rate;

			internal Invocation(MonoBehaviour target, string method, float due, float rate)
			{
				this.target = target;
				this.method = method;
				this.due = due;
				this.rate = rate;
			}
		}

		sealed class FrameContext : SynchronizationContext
		{
			internal readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

			public override void Post(SendOrPostCallback d, object state)
			{
				lock (posted)
					posted.Enqueue((d, state));
			}
		}

		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		static readonly List<(Object, float)> destroys = new List<(Object, float)>();
		static FrameContext context = new FrameContext();
		internal static bool inFixedUpdate;

		public static bool QuitRequested { get; internal set; }

		// Steps frames until Application.Quit() or the limit; answers the number of frames run.
		public static int Run(int maxFrames)
		{
			int frames = 0;
			while (!QuitRequested && frames < maxFrames)
			{
				Frame();
				frames++;
			}
			return frames;
		}

		public static void Frame()
		{
			if (SynchronizationContext.Current != context)
				SynchronizationContext.SetSynchronizationContext(context);
			Time.Advance(FrameStep);

			foreach (var mb in Live())
				if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
				{
					mb.started = true;
					if (Messages.Send(mb, "Start") is IEnumerator routine)
						StartCoroutine(mb, routine);
				}

			inFixedUpdate = true;
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Send("FixedUpdate");
				Resume(Phase.Fixed);
			}
			inFixedUpdate = false;

			Send("Update");
			RunPosted();
			Resume(Phase.Update);
			foreach (var invocation in invokes.Where(i => i.due <= Time.time).ToArray())
			{
				if (invocation.rate >= 0f)
					invocation.due += Math.Max(invocation.rate, 1e-5f);
				else
					invokes.Remove(invocation);
				if (invocation.target)
					Messages.Send(invocation.target, invocation.method);
				else
					invokes.Remove(invocation);
			}
			foreach (var operation in operations.Where(o => o.frame < Time.frameCount).ToArray())
			{
				operations.Remove(operation);
				operation.Finish();
			}
			Send("LateUpdate");
			Resume(Phase.EndOfFrame);

			foreach (var due in destroys.Where(d => d.Item2 <= Time.time).ToArray())
			{
				destroys.Remove(due);
				Object.DestroyNow(due.Item1);
			}
			if (QuitRequested)
				foreach (var mb in Live())
					Messages.Send(mb, "OnApplicationQuit");
		}

		// Clears every object, coroutine, scene and clock, as at start-up (for tests).
		public static void Reset()
		{
			foreach (var go in GameObject.all.ToArray())
				go.DestroyTree();
			GameObject.all.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			operations.Clear();
			destroys.Clear();
			context = new FrameContext();
			QuitRequested = false;
			Time.Reset();
			SceneManager.Reset();
		}

		internal static void ScheduleDestroy(Object obj, float delay) { destroys.Add((obj, Time.time + delay)); }

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				return null;
			var coroutine = new Coroutine { owner = owner };
			coroutine.stack.Push(routine);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			behaviours.RemoveAll(mb => mb.destroyed);
			return behaviours.ToArray();
		}

		static void Send(string message)
		{
			foreach (var mb in Live())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
					Messages.Send(mb, message);
		}

		static void Resume(Phase phase)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done)
					continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy)
					c.Stop();
				else if (c.Ready(phase))
					c.Step();
			}
		}

		static void RunPosted()
		{
			while (true)
			{
				(SendOrPostCallback, object) work;
				lock (context.posted)
				{
					if (context.posted.Count == 0)
						return;
					work = context.posted.Dequeue();
				}
				try
				{
					work.Item1(work.Item2);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	public static class Time
	{
		static float frameDelta;

		public static float time { get; private set; }
		public static float deltaTime { get { return PlayerLoop.inFixedUpdate ? fixedDeltaTime : frameDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float unscaledTime { get { return time; } }
		public static int frameCount { get; private set; }
		internal static float fixedTime;

		internal static void Advance(float step)
		{
			frameCount++;
			frameDelta = step;
			time += step;
		}

		internal static void Reset()
		{
			time = fixedTime = frameDelta = 0f;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
		}
	}
}
