using System;
using System.Collections;
using System.Collections.Generic;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro
{
	/// <summary>
	/// "Game"物件上的元件: 每幀與每個固定幀執行登記的更新
	/// </summary>
	public class UpdaterManager : MonoBehaviour, ICoroutineRunner
	{
		/// <summary>
		/// 更新清單, RunOnce的只在下一次執行一次
		/// </summary>
		public class Updater
		{
			private readonly List<Action> actions = new List<Action>();
			private readonly List<Action> once = new List<Action>();

			public void Add(Action action)
			{
				actions.Add(action);
			}

			public void Remove(Action action)
			{
				actions.Remove(action);
			}

			public void RunOnce(Action action)
			{
				once.Add(action);
			}

			public void Run()
			{
				foreach (var action in actions.ToArray())
				{
					action();
				}
				if (once.Count > 0)
				{
					var list = once.ToArray();
					once.Clear();
					foreach (var action in list)
					{
						action();
					}
				}
			}
		}

		public Updater Frame { get; } = new Updater();

		public Updater Fixed { get; } = new Updater();

		private void Update()
		{
			Frame.Run();
		}

		private void FixedUpdate()
		{
			Fixed.Run();
		}

		public void Delay(Action action, float seconds)
		{
			StartCoroutine(DelayRoutine(action, seconds));
		}

		public void DelayInvoke(Action action, float seconds)
		{
			Delay(action, seconds);
		}

		private IEnumerator DelayRoutine(Action action, float seconds)
		{
			yield return new WaitForSeconds(seconds);
			action();
		}
	}
}
