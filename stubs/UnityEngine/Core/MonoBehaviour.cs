// Stand-in for Unity (UnityEngine): MonoBehaviour with its messages, coroutines and Invoke, and the yield instructions.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		// The object became active (or the script was added to an active one): Awake once, then OnEnable.
		internal void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				Messages.Send(this, "Awake");
			}
			if (enabledSelf && !destroyed && gameObject.activeInHierarchy)
				Messages.Send(this, "OnEnable");
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (var c in PlayerLoop.coroutines.Where(c => c.owner == this).ToArray())
				c.Stop();
		}

		public void Invoke(string methodName, float time) { PlayerLoop.invokes.Add(new PlayerLoop.Invocation(this, methodName, Time.time + time, -1f)); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.invokes.Add(new PlayerLoop.Invocation(this, methodName, Time.time + time, repeatRate)); }

		public void CancelInvoke() { PlayerLoop.invokes.RemoveAll(i => i.target == this); }

	}

	public class YieldInstruction { }

	// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal object waitingFor;
		internal int waitFrame;
		internal float waitUntil;
		internal bool done;

		internal void Stop()
		{
			done = true;
			PlayerLoop.coroutines.Remove(this);
		}

		// Runs until the next yield that waits, or the end.
		internal void Step()
		{
			while (!done)
			{
				var top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done)
					return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				var current = top.Current;
				if (current is IEnumerator nested && !(current is CustomYieldInstruction))
				{
					stack.Push(nested);
					continue;
				}
				waitingFor = current;
				waitFrame = Time.frameCount;
				if (current is WaitForSeconds seconds)
					waitUntil = Time.time + seconds.seconds;
				return;
			}
		}

		// Whether what it waits for is over, in the given phase of the frame.
		internal bool Ready(PlayerLoop.Phase phase)
		{
			switch (waitingFor)
			{
				case WaitForEndOfFrame _:
					return phase == PlayerLoop.Phase.EndOfFrame;
				case WaitForFixedUpdate _:
					return phase == PlayerLoop.Phase.Fixed;
				case WaitForSeconds _:
					return phase == PlayerLoop.Phase.Update && Time.time >= waitUntil;
				case CustomYieldInstruction custom:
					return phase == PlayerLoop.Phase.Update && !custom.keepWaiting;
				case Coroutine other:
					return phase == PlayerLoop.Phase.Update && other.done;
				case AsyncOperation operation:
					return phase == PlayerLoop.Phase.Update && operation.isDone;
				default:
					return phase == PlayerLoop.Phase.Update && Time.frameCount > waitFrame;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;

		public WaitForSecondsRealtime(float time) { until = Time.time + time; }

		public override bool keepWaiting { get { return Time.time < until; } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Action complete;
		internal readonly int frame = Time.frameCount;
		bool done;

		public bool isDone { get { return done; } }

		internal AsyncOperation(Action complete = null)
		{
			this.complete = complete;
			PlayerLoop.operations.Add(this);
		}

		// Called by the frame loop on the frame after it began.
		internal void Finish()
		{
			complete?.Invoke();
			done = true;
		}
	}
}
