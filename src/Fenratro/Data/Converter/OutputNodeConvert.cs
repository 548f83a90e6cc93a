/*
 * Converts flow OutputNode graphs to and from a compact brace text form. Serialize walks
 * serializable members by reflection and writes { header : v1, v2, ... }, where the header is the
 * type's integer id from the mapping or its quoted name. Deserialize parses the text with
 * ActionLexer and ActionParser, then walks the tree with ActionListener. The listener keeps a
 * stack of accessors. A scalar value is assigned to the top accessor's member at CurrentIndex, and
 * a finished nested node is popped, assigned into its parent, and advances the parent's index.
 * Values are matched to members purely by position, so the member order must be the same when
 * writing and reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using UnityEngine;

using Fenratro.Data.Converter.NodeParser;
using Fenratro.Flow;
using Fenratro.Flow.Battle;

using Antlr4.Runtime;
using Antlr4.Runtime.Misc;

namespace Fenratro.Data.Converter
{
	[Obsolete("即將替換成 FastOutputNodeConvert")]
	public class OutputNodeConvert
	{
		private static readonly Dictionary<int, Type> mapping = new Dictionary<int, Type>
		{
			{ 0,	typeof(DebugAction)				},
			{ 100,	typeof(NpcPropertyCondition)	},
			{ 201,	typeof(BillboardAction)			},
			{ 202,	typeof(ShowBillboardAction)		},
			{ 210,	typeof(NpcNavMoveAction)		},
			{ 211,	typeof(ResetEventBoxAction)		},
			{ 212,	typeof(ResetNPCAction)			},
			{ 213,	typeof(ResetCullingAction)		},
			{ 300,	typeof(SetNpcTalkIdAction)		},
			{ 301,	typeof(SetNpcAppearanceAction)	},
			{ 302,	typeof(SetNpcDefaultAnimationAction) },
			{ 303,	typeof(SetNpcScheduleAction)	},
			{ 400,	typeof(DataTimeNode)			},
			{ 401,	typeof(QuestEventNode)			},
			{ 500,	typeof(BattleRootNode)			},
			{ 501,	typeof(EventCollectionNode)		}
		};

		public static string Serialize(object obj)
		{
			return Serialize(obj, mapping);
		}

		public static string Serialize(object obj, Dictionary<int, Type> mapping)
		{
			if (obj == null)
			{
				return "Null";
			}

			// The mapping is inverted to look up ids by type. ToDictionary throws if one type
			// appears under two ids.
			Dictionary<Type, int> typeMapping = mapping.ToDictionary(item => item.Value, item => item.Key);

			Type objType = obj.GetType();
			IList<MemberInfo> members = Helper.GetSerializableMembers(objType);

			string line = "{ ";
			// Only OutputNode types get a header; other nested objects are written with their
			// member values only. For example, a type mapped to 201 starts as "{ 201 : ", and an
			// unmapped node starts with its quoted class name.
			if (typeof(OutputNode).IsAssignableFrom(obj.GetType()))
			{
				if (typeMapping.ContainsKey(objType))
					line = line + typeMapping[objType] + " : ";
				else
					line = line + "\"" + objType.Name + "\" : ";
			}

			foreach (var member in members)
			{
				Accessor m = null;

				if (member is FieldInfo)
				{
					var f = member as FieldInfo;
					m = new FieldAccessor(obj, f);
				}
				else if (member is PropertyInfo)
				{
					var p = member as PropertyInfo;
					m = new PropertyAccessor(obj, p);
				}

				// Floats use five fixed decimals in invariant culture, so 1.5f becomes 1.50000
				// whatever the current locale's decimal separator is.
				if (m.Type.IsPrimitive)
				{
					if (m.Type == typeof(float))
					{
						float value = (float)m.Value;
						line += value.ToString("0.00000", CultureInfo.InvariantCulture);
					}
					else
					{
						line = line + m.Value;
					}
				}
				else if (m.Type == typeof(string))
				{
					line = line + "\"" + m.Value + "\"";
				}
				else if (m.Type.IsEnum)
				{
					// Enums are written as their integer value, not their name.
					line = line + ((int)m.Value);
				}
				else if (typeof(IList).IsAssignableFrom(m.Type))
				{
					if ((m.Value is IList list) && list.Count > 0)
					{
						line = line + "[ ";
						foreach (var item in list)
						{
							line = line + Serialize(item, mapping) + ", ";
						}
						// Strips the trailing ", " left after the last list item.
						line = line.Substring(0, line.Length - 2);
						line = line + " ]";
					}
					else
					{
						line = line + "[ ]";
					}
				}
				else
				{
					// Any other member type recurses, and a null member becomes the literal Null.
					line = line + Serialize(m.Value, mapping);
				}

				line = line + ", ";
			}

			// Strips the final ", " separator. For example, a non-node object with members 3 and
			// "a" yields { 3, "a"} followed by a space.
			line = line.Substring(0, line.Length - 2);
			line = line + "} ";

			return line;
		}

		public static OutputNode Deserialize(string str)
		{
			return Deserialize(str, mapping);
		}

		public static OutputNode Deserialize(string str, Dictionary<int, Type> mapping)
		{
			// Empty input or the text 0 means there is no node.
			if (string.IsNullOrEmpty(str) || str == "0")
			{
				return null;
			}

			var input = new AntlrInputStream(str);
			var lexer = new ActionLexer(input);
			var tokens = new CommonTokenStream(lexer);
			var parser = new ActionParser(tokens) { BuildParseTree = true };

			var tree = parser.main();

			ActionListener action = new ActionListener(mapping);
			// Any exception during the walk is logged with the input text and rethrown with its
			// stack trace intact.
			try
			{
				Antlr4.Runtime.Tree.ParseTreeWalker.Default.Walk(action, tree);
			}
			catch (Exception e)
			{
				Logger.LogError(str);
				Logger.LogError(e);
				throw ;
			}
			return action.Output;
		}
	}

	internal class ActionListener : ActionBaseListener
	{
		/// <summary>
		/// These namespaces are searched in order for quoted type names that are not in the
		/// mapping.
		/// </summary>
		public static readonly string[] namespaces = new string[]
		{
			"Fenratro.Flow", "Fenratro.Flow.Battle"
		};

		private Dictionary<int, Type> mapping;
		private List<Type> typeList;
		/// <summary>
		/// Used as a stack whose top is the last element, which is why EnterHeader writes to index
		/// Count - 1.
		/// </summary>
		private List<AccessorBase> stack = new List<AccessorBase>();
		private List<OutputNode> result = new List<OutputNode>();

		public OutputNode Output { get; private set; }

		public ActionListener(Dictionary<int, Type> mapping)
		{
			this.mapping = mapping;
			typeList = mapping.Values.ToList();
		}

		public override void EnterMain([NotNull] ActionParser.MainContext context)
		{
		}

		/// <summary>
		/// At most one top-level node is allowed; two or more throw NotSupportedException.
		/// </summary>
		public override void ExitMain([NotNull] ActionParser.MainContext context)
		{
			if (result.Count == 0)
			{
				Output = null;
			}
			else if (result.Count == 1)
			{
				Output = result[0];
			}
			else
			{
				throw new NotSupportedException("不支援多個 OutputNode 解析 !!");
			}
		}

		public override void EnterAction([NotNull] ActionParser.ActionContext context)
		{
			// A null placeholder is pushed because the concrete type is known only when
			// EnterHeader runs and replaces this slot.
			stack.Push(null);
		}

		/// <summary>
		/// If Peek yields an accessor, the finished node fills that parent's current member and
		/// advances its index. Otherwise the node is collected into result as a top-level output.
		/// </summary>
		public override void ExitAction([NotNull] ActionParser.ActionContext context)
		{
			var obj = stack.Pop();
			var peek = stack.Peek();
			if (peek != null)
			{
				peek[peek.CurrentIndex].Value = obj.Object;
				peek.CurrentIndex++;
				return;
			}
			else
			{
				if (obj != null)
				{
					result.Add(obj.Object as OutputNode);
				}
			}
		}

		public override void EnterHeader([NotNull] ActionParser.HeaderContext context)
		{
			var type = GetTypeByHeader(context);
			var accessor = new ClassAccessor(type, true);
			stack[stack.Count - 1] = accessor;
		}

		public override void EnterArray([NotNull] ActionParser.ArrayContext context)
		{
			var type = stack.Peek();
			// The list's element type comes from the parent member currently being filled.
			var accessor = new ListAccessor(type[type.CurrentIndex].Type, true);
			stack.Push(accessor);
		}

		public override void ExitArray([NotNull] ActionParser.ArrayContext context)
		{
			var obj = stack.Pop();
			var peek = stack.Peek();
			peek[peek.CurrentIndex].Value = obj.Object;
			peek.CurrentIndex++;
		}

		public override void EnterObject([NotNull] ActionParser.ObjectContext context)
		{
			var type = stack.Peek();
			var itemType = type[type.CurrentIndex].Type;
			ClassAccessor accessor = null;

			// For an OutputNode-typed member, the first argument may name the concrete type, as a
			// quoted name or a digit id. When it resolves, context.children is cleared, so the
			// walker visits none of this object's children and ExitObject follows directly.
			if (typeof(OutputNode).IsAssignableFrom(itemType))
			{
				var args = context?.arguments()?.value();
				bool typeCheck = args != null && args.Length > 0;
				if (typeCheck)
				{
					var key = string.Empty;
					if (args[0].STRING() != null)
					{
						key = args[0].STRING().GetText();
					}
					else if (args[0].DIGITS() != null)
					{
						key = args[0].DIGITS().GetText();
					}
					var overrideType = GetTypeByText(key);
					if (overrideType != null)
					{
						accessor = new ClassAccessor(overrideType, true);
						context.children.Clear();
					}
				}
			}
			else
			{
				accessor = new ClassAccessor(itemType, true);
			}

			stack.Push(accessor);
		}

		public override void ExitObject([NotNull] ActionParser.ObjectContext context)
		{
			var obj = stack.Pop();
			var peek = stack.Peek();
			peek[peek.CurrentIndex].Value = obj.Object;
			peek.CurrentIndex++;
		}

		public override void EnterValue([NotNull] ActionParser.ValueContext context)
		{
		}

		public override void ExitValue([NotNull] ActionParser.ValueContext context)
		{
			var value = context.GetText();
			var peek = stack.Peek();

			object v = null;
			// Only leaf values are assigned here; nested objects, actions and arrays assign
			// themselves in their own Exit handlers.
			if (context.@object() == null && context.action() == null && context.array() == null)
			{
				Accessor acess = peek[peek.CurrentIndex];
				if (context.NUMBER() != null)
				{
					// NUMBER text is parsed as a float and truncated when the target member is
					// int, so 2.9 becomes 2.
					var num = float.Parse(value, CultureInfo.InvariantCulture);
					if (acess.Type == typeof(int))
					{
						v = (int)num;
					}
					else
					{
						v = num;
					}
				}
				else if (context.DIGITS() != null)
				{
					v = int.Parse(value);
				}
				else if (context.STRING() != null)
				{
					v = value.Trim('"');
				}
				else if (context.BOOLEAN() != null)
				{
					v = bool.Parse(value);
				}
				else if (context.NULL() != null)
				{
				}
				// A NULL token leaves v null but still advances CurrentIndex, so the values after
				// it keep their positions.
				acess.Value = v;
				peek.CurrentIndex++;

			}
		}

		private Type GetTypeByHeader(ActionParser.HeaderContext context)
		{
			return GetTypeByText(context.GetText());
		}

		private Type GetTypeByText(string s)
		{
			// Quoted text is a type name, matched first against mapped types by short name (for
			// example "DebugAction"), then tried in each listed namespace. Unquoted text must be
			// an integer id, and int.Parse throws if it is not.
			if (s.Length > 0)
			{
				if (s[0] == '"')
				{
					s = s.Trim('"');
					var t = typeList.Find(item => item.Name == s);
					if (t != null)
					{
						return t;
					}
					else
					{
						var assembly = typeof(OutputNode).Assembly;
						for (int i = 0; i < namespaces.Length; i++)
						{
							var typeStr = namespaces[i] + "." + s;
							t = assembly.GetType(typeStr);
							if (t != null)
							{
								return t;
							}
						}
					}
				}
				else
				{
					var id = int.Parse(s);
					if (mapping.ContainsKey(id))
					{
						return mapping[id];
					}
				}
			}
			// Empty text, an unknown id or an unresolved name all return null.
			return null;
		}
	}

}
