using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

/// <summary>
/// ActionParser 語法樹的走訪介面
/// </summary>
public interface IActionListener : IParseTreeListener
{
	void EnterMain([NotNull] ActionParser.MainContext context);
	void ExitMain([NotNull] ActionParser.MainContext context);
	void EnterAction([NotNull] ActionParser.ActionContext context);
	void ExitAction([NotNull] ActionParser.ActionContext context);
	void EnterHeader([NotNull] ActionParser.HeaderContext context);
	void ExitHeader([NotNull] ActionParser.HeaderContext context);
	void EnterArguments([NotNull] ActionParser.ArgumentsContext context);
	void ExitArguments([NotNull] ActionParser.ArgumentsContext context);
	void EnterValue([NotNull] ActionParser.ValueContext context);
	void ExitValue([NotNull] ActionParser.ValueContext context);
	void EnterObject([NotNull] ActionParser.ObjectContext context);
	void ExitObject([NotNull] ActionParser.ObjectContext context);
	void EnterArray([NotNull] ActionParser.ArrayContext context);
	void ExitArray([NotNull] ActionParser.ArrayContext context);
}
