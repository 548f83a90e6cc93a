using System.Collections.Generic;
using System.Linq;
using Fenratro.Flow;

namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 演出(Movie)進行中
	/// </summary>
	public class Performance : MainState
	{
		private List<ActionNode> steps;
		private int index;

		protected override void OnEnable()
		{
			var args = fsm.eventArgs as PerformanceEventArgs;
			var graph = args.Graph ?? new MovieEventGraph(args.Json);
			steps = graph.Output is MultiAction multi ? multi.ToList() : new List<ActionNode> { graph.Output as ActionNode };
			index = 0;
			Next();
		}

		/// <summary>
		/// 依序執行演出的每一步, 可排程的步驟完成後才往下, 全部做完送PERFORMANCEEND
		/// </summary>
		private void Next()
		{
			while (index < steps.Count)
			{
				var step = steps[index++];
				if (step is IRunnable runnable)
				{
					runnable.Completed = Next;
					runnable.Start();
					return;
				}
				step?.GetValue();
			}
			SendEvent(MainStateMachine.PERFORMANCEEND);
		}
	}
}
