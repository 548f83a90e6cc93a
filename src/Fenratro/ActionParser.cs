using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;

/// <summary>
/// 動作字串 (ActionLexer 的記號) 的遞迴下降語法分析, 產生給 IActionListener 走訪的語法樹:
/// main: value EOF; value: STRING | NUMBER | DIGITS | BOOLEAN | NULL | action | object | array;
/// action: '{' header ':' arguments? '}'; header: DIGITS | STRING; object: '{' arguments? '}';
/// arguments: value (',' value)*; array: '[' arguments? ']'
/// </summary>
public class ActionParser : Parser
{
	public const int RULE_main = 0, RULE_action = 1, RULE_header = 2, RULE_arguments = 3, RULE_value = 4, RULE_object = 5, RULE_array = 6;

	private const int Comma = 1, OpenBrace = 2, Colon = 3, CloseBrace = 4, OpenBracket = 5, CloseBracket = 6;

	public static readonly string[] ruleNames = { "main", "action", "header", "arguments", "value", "object", "array" };

	private static readonly string[] tokenNames = { "<INVALID>", "','", "'{'", "':'", "'}'", "'['", "']'", "BOOLEAN", "NULL", "DIGITS", "STRING", "NUMBER", "WS" };

	private readonly ITokenStream tokens;

	public ActionParser(ITokenStream input) : base(input)
	{
		tokens = input;
	}

	public override IVocabulary Vocabulary => ActionLexer.DefaultVocabulary;

	public override string[] RuleNames => ruleNames;

	public override string GrammarFileName => "Action.g4";

	public MainContext main()
	{
		var context = new MainContext(null, 0);
		context.AddChild(Value(context));
		if (tokens.LA(1) != TokenConstants.EOF)
			throw Error("多餘的內容");
		return context;
	}

	private ValueContext Value(ParserRuleContext parent)
	{
		var context = new ValueContext(parent, RULE_value);
		switch (tokens.LA(1))
		{
			case ActionLexer.STRING:
			case ActionLexer.NUMBER:
			case ActionLexer.DIGITS:
			case ActionLexer.BOOLEAN:
			case ActionLexer.NULL:
				Match(context, tokens.LA(1));
				break;
			case OpenBrace:
				int second = tokens.LA(2);
				if ((second == ActionLexer.DIGITS || second == ActionLexer.STRING) && tokens.LA(3) == Colon)
					context.AddChild(Action(context));
				else
					context.AddChild(Object(context));
				break;
			case OpenBracket:
				context.AddChild(Array(context));
				break;
			default:
				throw Error("需要值");
		}
		return context;
	}

	private ActionContext Action(ParserRuleContext parent)
	{
		var context = new ActionContext(parent, RULE_action);
		Match(context, OpenBrace);
		var header = new HeaderContext(context, RULE_header);
		Match(header, tokens.LA(1));
		context.AddChild(header);
		Match(context, Colon);
		if (tokens.LA(1) != CloseBrace)
			context.AddChild(Arguments(context));
		Match(context, CloseBrace);
		return context;
	}

	private ObjectContext Object(ParserRuleContext parent)
	{
		var context = new ObjectContext(parent, RULE_object);
		Match(context, OpenBrace);
		if (tokens.LA(1) != CloseBrace)
			context.AddChild(Arguments(context));
		Match(context, CloseBrace);
		return context;
	}

	private ArrayContext Array(ParserRuleContext parent)
	{
		var context = new ArrayContext(parent, RULE_array);
		Match(context, OpenBracket);
		if (tokens.LA(1) != CloseBracket)
			context.AddChild(Arguments(context));
		Match(context, CloseBracket);
		return context;
	}

	private ArgumentsContext Arguments(ParserRuleContext parent)
	{
		var context = new ArgumentsContext(parent, RULE_arguments);
		context.AddChild(Value(context));
		while (tokens.LA(1) == Comma)
		{
			Match(context, Comma);
			context.AddChild(Value(context));
		}
		return context;
	}

	private void Match(ParserRuleContext context, int type)
	{
		var token = tokens.LT(1);
		if (token.Type != type)
			throw Error("需要 " + tokenNames[type]);
		tokens.Consume();
		context.AddChild(token);
	}

	private Exception Error(string message)
	{
		var token = tokens.LT(1);
		return new FormatException($"{message}, 位置 {token.StartIndex}: '{token.Text}'");
	}

	public class MainContext : ParserRuleContext
	{
		public MainContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_main;
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterMain(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitMain(this);
	}

	public class ActionContext : ParserRuleContext
	{
		public ActionContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_action;
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterAction(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitAction(this);
	}

	public class HeaderContext : ParserRuleContext
	{
		public HeaderContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_header;
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterHeader(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitHeader(this);
	}

	public class ArgumentsContext : ParserRuleContext
	{
		public ArgumentsContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_arguments;
		public ValueContext[] value() => GetRuleContexts<ValueContext>();
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterArguments(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitArguments(this);
	}

	public class ValueContext : ParserRuleContext
	{
		public ValueContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_value;
		public ITerminalNode STRING() => GetToken(ActionLexer.STRING, 0);
		public ITerminalNode NUMBER() => GetToken(ActionLexer.NUMBER, 0);
		public ITerminalNode DIGITS() => GetToken(ActionLexer.DIGITS, 0);
		public ITerminalNode BOOLEAN() => GetToken(ActionLexer.BOOLEAN, 0);
		public ITerminalNode NULL() => GetToken(ActionLexer.NULL, 0);
		public ActionContext action() => GetRuleContext<ActionContext>(0);
		public ObjectContext @object() => GetRuleContext<ObjectContext>(0);
		public ArrayContext array() => GetRuleContext<ArrayContext>(0);
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterValue(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitValue(this);
	}

	public class ObjectContext : ParserRuleContext
	{
		public ObjectContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_object;
		public ArgumentsContext arguments() => GetRuleContext<ArgumentsContext>(0);
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterObject(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitObject(this);
	}

	public class ArrayContext : ParserRuleContext
	{
		public ArrayContext(ParserRuleContext parent, int state) : base(parent, state) { }
		public override int RuleIndex => RULE_array;
		public override void EnterRule(IParseTreeListener listener) => (listener as IActionListener)?.EnterArray(this);
		public override void ExitRule(IParseTreeListener listener) => (listener as IActionListener)?.ExitArray(this);
	}
}
