using MoonSharp.Interpreter;

namespace Fenratro.Data
{
	/// <summary>
	/// 公式: 一個 Lua 運算式, 在共用的 Script 上以其全域變數求值
	/// </summary>
	public class Formula
	{
		/// <summary>
		/// 所有公式共用的 Lua 環境 (戰鬥時把單位的數值設為全域變數)
		/// </summary>
		public static readonly Script SharedScript = new Script(CoreModules.Preset_HardSandbox);

		private DynValue function;

		public string Expression { get; }

		public Formula(string expression)
		{
			Expression = expression;
		}

		public float Evaluate(params (string name, int value)[] variables)
		{
			foreach (var (name, value) in variables)
				SharedScript.Globals.Set(name, DynValue.NewNumber(value));
			if (function == null)
				function = SharedScript.LoadString("return " + Expression);
			return (float)SharedScript.Call(function).CastToNumber().GetValueOrDefault();
		}
	}
}
