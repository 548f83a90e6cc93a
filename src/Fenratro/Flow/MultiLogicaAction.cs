using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Flow
{
	/// <summary>
	/// 依序執行條件與動作, 遇到 false 即停止
	/// </summary>
	public class MultiLogicaAction : ActionNode, IEnumerable<OutputNode<bool>>
	{
		public List<OutputNode<bool>> listNode = new List<OutputNode<bool>>();

		public override bool GetValue()
		{
			for (int i = 0; i < listNode.Count; i++)
			{
				if (listNode[i] != null && !listNode[i].GetValue())
				{
					return false;
				}
			}
			return base.GetValue();
		}

		public IEnumerator<OutputNode<bool>> GetEnumerator()
		{
			return listNode.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return listNode.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Join("\n", listNode.Select(n => n?.ToString()));
		}
	}
}
