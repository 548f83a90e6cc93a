using System.Collections.Generic;
using System.Linq;
using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// 公式表的一列 (Id 如 fm_exp)
	/// </summary>
	public class FormulaItem : Item
	{
		/// <summary>
		/// 找不到公式時使用, 值為 0
		/// </summary>
		public static readonly FormulaItem Default = new FormulaItem {Formula = new Formula("0")};

		public string Desc { get; set; }

		[FieldConverter(typeof(FormulaConverter))]
		public Formula Formula { get; set; }

		public float Evaluate(params (string name, int value)[] variables)
		{
			return Formula.Evaluate(variables);
		}

		public float Evaluate(Dictionary<string, int> variables)
		{
			return Formula.Evaluate(variables.Select(p => (p.Key, p.Value)).ToArray());
		}

		public int EvaluateToInt(params (string name, int value)[] variables)
		{
			return (int)Evaluate(variables);
		}

		public int EvaluateToInt(Dictionary<string, int> variables)
		{
			return (int)Evaluate(variables);
		}
	}
}
