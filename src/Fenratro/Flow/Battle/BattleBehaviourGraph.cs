using System.Collections.Generic;

namespace Fenratro.Flow.Battle
{
	/// <summary>
	/// 戰鬥行為流程圖
	/// </summary>
	public class BattleBehaviourGraph : BaseFlowGraph
	{
		/// <summary>
		/// 戰鬥中所有行為圖共用的變數, 戰鬥結束時清除
		/// </summary>
		public static Dictionary<string, OutputNode> SharedVariables { get; set; }

		public BattleBehaviourGraph()
		{
		}

		public BattleBehaviourGraph(BattleRootNode root) : base(root)
		{
		}
	}
}
