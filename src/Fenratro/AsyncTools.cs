using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// async/await 與 Unity 主執行緒之間的橋接：切換執行緒，以及等待秒數、影格與 AsyncOperation
/// </summary>
public static class AsyncTools
{
	public class Awaiter : INotifyCompletion
	{
		private readonly Func<bool> isCompleted;
		private readonly Action<Action> schedule;

		public Awaiter(Func<bool> isCompleted, Action<Action> schedule)
		{
			this.isCompleted = isCompleted;
			this.schedule = schedule;
		}

		public bool IsCompleted => isCompleted();

		public Awaiter GetAwaiter() => this;

		public void GetResult()
		{
		}

		public void OnCompleted(Action continuation) => schedule(continuation);
	}

	private class Runner : MonoBehaviour
	{
		public readonly List<(Func<bool> done, Action continuation)> waiting = new List<(Func<bool>, Action)>();

		private void Update()
		{
			while (mainQueue.TryDequeue(out var action))
			{
				action();
			}
			var current = waiting.ToArray();
			waiting.Clear();
			foreach (var wait in current)
			{
				if (wait.done())
				{
					wait.continuation();
				}
				else
				{
					waiting.Add(wait);
				}
			}
		}
	}

	private static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
	private static Runner runner;
	private static int mainThreadId = -1;

	private static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Initialize()
	{
		if (runner != null)
		{
			return;
		}
		mainThreadId = Thread.CurrentThread.ManagedThreadId;
		var go = new GameObject(nameof(AsyncTools));
		UnityEngine.Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<Runner>();
	}

	private static void RunOnMain(Action action)
	{
		Initialize();
		if (IsMainThread)
		{
			action();
		}
		else
		{
			mainQueue.Enqueue(action);
		}
	}

	private static Awaiter WaitUntil(Func<bool> done)
	{
		return new Awaiter(() => false, c => RunOnMain(() => runner.waiting.Add((done, c))));
	}

	public static Awaiter Main => ToMainThread();

	public static Awaiter ToMainThread()
	{
		return new Awaiter(() => runner != null && IsMainThread, c =>
		{
			mainQueue.Enqueue(c);
			Initialize();
		});
	}

	public static Awaiter ToThreadPool()
	{
		return new Awaiter(() => Thread.CurrentThread.IsThreadPoolThread, c => ThreadPool.QueueUserWorkItem(_ => c()));
	}

	/// <summary>等待遊戲時間 seconds 秒（0 為下一影格）</summary>
	public static Awaiter Delay(float seconds)
	{
		int frame = Time.frameCount;
		float end = Time.time + seconds;
		return WaitUntil(() => Time.frameCount > frame && Time.time >= end);
	}

	public static Awaiter WaitForSeconds(float seconds) => Delay(seconds);

	public static Awaiter WaitForEndOfFrame()
	{
		return new Awaiter(() => false, c => RunOnMain(() => runner.StartCoroutine(Yield(new WaitForEndOfFrame(), c))));
	}

	public static Awaiter GetAwaiter(this float seconds) => Delay(seconds);

	public static Awaiter GetAwaiter(this int seconds) => Delay(seconds);

	public static Awaiter GetAwaiter(this AsyncOperation operation)
	{
		var wait = WaitUntil(() => operation.isDone);
		return new Awaiter(() => operation.isDone, wait.OnCompleted);
	}

	public static Awaiter GetAwaiter(this WaitForSeconds instruction) => FromYield(instruction);

	public static Awaiter GetAwaiter(this WaitForSecondsRealtime instruction) => FromYield(instruction);

	private static Awaiter FromYield(object instruction)
	{
		return new Awaiter(() => false, c => RunOnMain(() => runner.StartCoroutine(Yield(instruction, c))));
	}

	private static IEnumerator Yield(object instruction, Action continuation)
	{
		yield return instruction;
		continuation();
	}
}
