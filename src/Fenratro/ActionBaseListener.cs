using Antlr4.Runtime.Misc;
using IParseTreeListener = Antlr4.Runtime.Tree.IParseTreeListener;
using IToken = Antlr4.Runtime.IToken;
using IErrorNode = Antlr4.Runtime.Tree.IErrorNode;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;

[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6")]
[System.CLSCompliant(false)]
public class ActionBaseListener : IActionListener {
	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.main"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterMain([NotNull] ActionParser.MainContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.main"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitMain([NotNull] ActionParser.MainContext context)
	{
	}

	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.action"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterAction([NotNull] ActionParser.ActionContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.action"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitAction([NotNull] ActionParser.ActionContext context)
	{
	}

	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.header"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterHeader([NotNull] ActionParser.HeaderContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.header"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitHeader([NotNull] ActionParser.HeaderContext context)
	{
	}

	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.arguments"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterArguments([NotNull] ActionParser.ArgumentsContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.arguments"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitArguments([NotNull] ActionParser.ArgumentsContext context)
	{
	}

	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.value"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterValue([NotNull] ActionParser.ValueContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.value"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitValue([NotNull] ActionParser.ValueContext context)
	{
	}

	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.@object"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterObject([NotNull] ActionParser.ObjectContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.@object"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitObject([NotNull] ActionParser.ObjectContext context)
	{
	}

	/// <summary>
	/// Enter a parse tree produced by <see cref="ActionParser.array"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterArray([NotNull] ActionParser.ArrayContext context)
	{
	}

	/// <summary>
	/// Exit a parse tree produced by <see cref="ActionParser.array"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitArray([NotNull] ActionParser.ArrayContext context)
	{
	}

	/// <inheritdoc/>
	/// <para>The default implementation does nothing.</para>
	public virtual void EnterEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context) { }
	/// <inheritdoc/>
	/// <para>The default implementation does nothing.</para>
	public virtual void ExitEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context) { }
	/// <inheritdoc/>
	/// <para>The default implementation does nothing.</para>
	public virtual void VisitTerminal([NotNull] ITerminalNode node) { }
	/// <inheritdoc/>
	/// <para>The default implementation does nothing.</para>
	public virtual void VisitErrorNode([NotNull] IErrorNode node) { }
}
