using System.Collections.Generic;
using System.Linq;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Flow;

namespace Fenratro.Features
{
	/// <summary>
	/// 依序執行 NPC 作息排程的每一步, 會等待需要時間的步驟完成
	/// </summary>
	public class SchedulerComponent : IComponent
	{
		private readonly UpdaterManager.Updater updater;
		private List<ActionNode> steps;
		private IRunnable running;
		private bool paused;

		/// <summary>
		/// 進行中 (或下一個) 步驟的索引, 存檔用
		/// </summary>
		public int NextIndex { get; set; }

		public string SchedulerId { get; set; }

		public string NodeGUID { get; set; }

		public SchedulerComponent(UpdaterManager.Updater updater)
		{
			this.updater = updater;
		}

		public void ExecuteByGraph(ScheduleGraph graph, bool pause)
		{
			Stop();
			SchedulerId = graph.Id;
			NodeGUID = graph.StartGUID;
			steps = graph.Output is MultiAction multi ? multi.ToList() : new List<ActionNode> { graph.Output as ActionNode };
			NextIndex = graph.StartIndex < 0 ? 0 : graph.StartIndex;
			paused = pause;
			if (!paused)
			{
				updater.RunOnce(Next);
			}
		}

		public void Pause()
		{
			paused = true;
			// 暫停時送出的完成(如移動被停下)不是這一步的結束, 繼續時這一步重新接著做
			var current = running;
			running = null;
			current?.Pause();
			running = current;
		}

		public void Resume()
		{
			if (!paused)
			{
				return;
			}
			paused = false;
			if (running != null)
			{
				running.Resume();
			}
			else
			{
				updater.RunOnce(Next);
			}
		}

		public void Stop()
		{
			var current = running;
			running = null;
			steps = null;
			current?.Stop();
			SchedulerId = null;
			NodeGUID = null;
			NextIndex = 0;
		}

		private void Next()
		{
			while (steps != null && !paused && running == null && NextIndex < steps.Count)
			{
				var step = steps[NextIndex];
				if (step is IRunnable runnable)
				{
					running = runnable;
					runnable.Completed = () => OnCompleted(runnable);
					runnable.Start();
					return;
				}
				step?.GetValue();
				NextIndex++;
			}
			if (steps != null && NextIndex >= steps.Count)
			{
				Stop();
			}
		}

		private void OnCompleted(IRunnable runnable)
		{
			if (running != runnable)
			{
				return;
			}
			running = null;
			NextIndex++;
			updater.RunOnce(Next);
		}
	}
}
