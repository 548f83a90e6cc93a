using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Flow
{
	/// <summary>
	/// 依序執行所有動作
	/// </summary>
	[Newtonsoft.Json.JsonObject]
	public class MultiAction : ActionNode, IEnumerable<ActionNode>
	{
		public List<ActionNode> actionListNode = new List<ActionNode>();

		public void Add(ActionNode item)
		{
			actionListNode.Add(item);
		}

		public void Remove(ActionNode item)
		{
			actionListNode.Remove(item);
		}

		public override bool GetValue()
		{
			for (int i = 0; i < actionListNode.Count; i++)
			{
				actionListNode[i]?.GetValue();
			}
			return base.GetValue();
		}

		public IEnumerator<ActionNode> GetEnumerator()
		{
			return actionListNode.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return actionListNode.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Join("\n", actionListNode.Select(n => n?.ToString()));
		}
	}
}
