using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Flow.Battle
{
	/// <summary>
	/// 戰鬥事件節點的集合, 依序執行
	/// </summary>
	public class EventCollectionNode : ActionNode, IEnumerable<OutputNode>
	{
		public List<OutputNode> child = new List<OutputNode>();

		public override bool GetValue()
		{
			for (int i = 0; i < child.Count; i++)
			{
				child[i]?.GetValue();
			}
			return base.GetValue();
		}

		public IEnumerator<OutputNode> GetEnumerator()
		{
			return child.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return child.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Join("\n", child.Select(n => n?.ToString()));
		}
	}
}
