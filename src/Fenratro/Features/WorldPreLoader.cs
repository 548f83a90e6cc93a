using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Features
{
	/// <summary>
	/// 每幀開始載入一筆(種類優先, 近的優先), 全部完成時通知登記的完成事件
	/// </summary>
	public class WorldPreLoader : IWorldPreLoader
	{
		private readonly List<Preloader> waiting = new List<Preloader>();
		private readonly List<Preloader> loading = new List<Preloader>();
		private readonly List<Action> completed = new List<Action>();
		private bool isDone = true;

		public Preloader Registered(PreLoaderType type, float distance, Action load)
		{
			var loader = new Preloader(type, distance, load);
			loader.OnCompele = () => loading.Remove(loader);
			waiting.Add(loader);
			isDone = false;
			return loader;
		}

		public void UnRegistered(Preloader loader)
		{
			waiting.Remove(loader);
			loading.Remove(loader);
		}

		/// <summary>
		/// 登記完成事件, 目前沒有要載入的時立刻執行一次
		/// </summary>
		public void RegisteredCompleted(Action completed)
		{
			this.completed.Add(completed);
			if (waiting.Count == 0 && loading.Count == 0)
			{
				completed();
			}
		}

		public void UnRegisteredCompleted(Action completed)
		{
			this.completed.Remove(completed);
		}

		public void Process()
		{
			if (waiting.Count > 0)
			{
				var next = waiting.OrderBy(l => l.Type).ThenBy(l => l.Distance).First();
				waiting.Remove(next);
				loading.Add(next);
				next.Load?.Invoke();
				return;
			}
			if (loading.Count == 0 && !isDone)
			{
				isDone = true;
				foreach (var action in completed.ToArray())
				{
					action();
				}
			}
		}
	}
}
