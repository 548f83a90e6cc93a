using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Flow
{
	/// <summary>
	/// 多個條件以 And / Or 合併
	/// </summary>
	public class LogicalNode : OutputNode<bool>, IEnumerable<OutputNode<bool>>
	{
		public LogicalOperator op;

		public List<OutputNode<bool>> inputListNode = new List<OutputNode<bool>>();

		public override bool GetValue()
		{
			if (op == LogicalOperator.And)
			{
				return inputListNode.All(n => n == null || n.GetValue());
			}
			return inputListNode.Any(n => n != null && n.GetValue());
		}

		public IEnumerator<OutputNode<bool>> GetEnumerator()
		{
			return inputListNode.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return inputListNode.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Join(" " + op + " ", inputListNode.Select(n => n?.ToString()));
		}
	}
}
