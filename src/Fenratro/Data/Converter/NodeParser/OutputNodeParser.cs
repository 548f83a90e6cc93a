/*
 * Scans JSON-like text one character at a time with a stack of state functions and reports what it
 * finds through events. Each state reads the current character and returns itself to stay, another
 * state to push, or null to pop. A state that stops on a delimiter it doesn't own steps the index
 * back, so the loop feeds that same character to the state below. Values are not accumulated: at
 * the character that ends a value, the state searches backwards with LastIndexOf for its start and
 * cuts the substring.
 */
using System;
using System.Collections.Generic;

namespace Fenratro.Data.Converter.NodeParser
{
    class OutputNodeParser
    {
        /// <summary>
        /// Gives the listener the content plus the name's bounds, start inclusive and end
        /// exclusive, rather than a substring.
        /// </summary>
        internal delegate void EnterObjectDelegate(string s, ref int start, ref int end);
        delegate Parser Parser(string s, ref int index);

        public event EnterObjectDelegate EnterObject;
        public event Action ExitObject;
        public event Action EnterVariable;
        public event Action ExitVariable;
        public event Action EnterArray;
        public event Action ExitArray;
        public event Action EnterString;
        public event Action<string> ExitString;
        public event Action EnterNumber;
        public event Action<string> ExitNumber;
        public event Action EnterBoolean;
        public event Action<string> ExitBoolean;
        public event Action ExitNull;

        /// <summary>
        /// Created once in the constructor, so states return the same delegate instances instead of
        /// allocating one per character.
        /// </summary>
        Parser parseVariable;
        Parser parseObject;
        Parser parseArguments;
        Parser parseArray;
        Parser parseNumber;
        Parser parseBoolean;
        Parser parseString;
        Parser parseNull;

        Stack<Parser> parser = new Stack<Parser>(64);

        public OutputNodeParser()
        {
            parseVariable = ParseVariable;
            parseObject = ParseObject;
            parseArguments = ParseArguments;
            parseArray = ParseArray;
            parseNumber = ParseNumber;
            parseBoolean = ParseBoolean;
            parseString = ParseString;
            parseNull = ParseNull;
        }

        public void PrintParser()
        {
            Console.Write("Stack = ");
            foreach (var p in parser)
            {
                Console.Write(p.Method.Name + ", ");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Chooses the next state from a value's first character; any other character, such as a
        /// space, keeps this state. A '{' fires nothing yet, because the object's name is known
        /// only when ParseObject reaches ':', ',' or '}'.
        /// </summary>
        Parser ParseVariable(string s, ref int index)
        {
            if (s[index] == '{')
            {
                return parseObject;
            }
            if (s[index] == '[')
            {
                EnterArray?.Invoke();
                return parseArray;
            }
            if (s[index] == 'n' || s[index] == 'N')
            {
                return parseNull;
            }
            if (s[index] == '"')
            {
                EnterString?.Invoke();
                return parseString;
            }
            if (s[index] == 'T' || s[index] == 't' || s[index] == 'F' || s[index] == 'f')
            {
                EnterBoolean?.Invoke();
                return parseBoolean;
            }
            if (char.IsDigit(s[index]) || s[index] == '-')
            {
                EnterNumber?.Invoke();
                return parseNumber;
            }
            // A delimiter here means the value is over or absent, so step back and pop to let the
            // enclosing state handle it.
            if (s[index] == '}' || s[index] == ']' || s[index] == ',')
            {
                --index;
                return null;
            }
            return parseVariable;
        }

        Parser ParseObject(string s, ref int index)
        {
            // The name runs from just after the nearest '{' to before the ':', with spaces and
            // then quotes trimmed. For {"Foo": 1} the ':' is at 6, so start 1 and end 5 trim to 2
            // and 4, end becomes 5, and the name is Foo.
            if (s[index] == ':')
            {
                int start = s.LastIndexOf('{', index) + 1;
                int end = index - 1;
                Trim(s, ref start, ref end, ' ');
                Trim(s, ref start, ref end, '"');
                end += 1;

                EnterObject?.Invoke(s, ref start, ref end);

                return parseArguments;
            }
            if (s[index] == ',')
            {
                // A ',' before any ':' means the object has no name. The index is set one past the
                // '{', and after the loop's increment scanning resumes two past it as arguments.
                index = s.LastIndexOf('{', index) + 1;
                EnterObject?.Invoke(string.Empty, ref index, ref index);

                return parseArguments;
            }

            if (s[index] == '}')
            {
                int start = s.LastIndexOf('{', index) + 1;
                int end = -1;
                // Looks back for the last ',', ':', ']' or '}'. '{' is not in that set, so for
                // {Foo} nothing is found, end stays -1, and start 1 exceeds it.
                for (int i = index - 1; i >= 0; i--)
                {
                    if (s[i] == ',' || s[i] == ':' || s[i] == ']' || s[i] == '}')
                    {
                        end = i;
                        break;
                    }
                }

                if (start > end)
                {
                    // 整行都是 name
                    end = index - 1;
                    Trim(s, ref start, ref end, ' ');
                    Trim(s, ref start, ref end, '"');
                    end += 1;
                    EnterObject?.Invoke(s, ref start, ref end);
                }

                ExitObject?.Invoke();
                return null;
            }

            return parseObject;
        }

        Parser ParseArguments(string s, ref int index)
        {
            // A closing bracket belongs to the enclosing object or array, so step back and pop to
            // let that state see the character.
            if (s[index] == ']' || s[index] == '}')
            {
                --index;
                return null;
            }
            if (s[index] == ',')
            {
                return parseArguments;
            }
            if (s[index] != ' ')
            {
                --index;
                return parseVariable;
            }
            return parseArguments;
        }

        Parser ParseArray(string s, ref int index)
        {
            if (s[index] == ']')
            {
                ExitArray?.Invoke();
                return null;
            }
            if (s[index] != ' ')
            {
                --index;
                return parseArguments;
            }
            return parseArray;
        }

        Parser ParseNumber(string s, ref int index)
        {
            // The value ends just before the delimiter and starts after the nearest ':', ',', '{'
            // or '[' before it. For [1,-23] the ']' at 6 gives end 5, start 3 and the text -23.
            // Spaces are kept, so after a ':' the text may begin with one.
            if (s[index] == ',' || s[index] == '}' || s[index] == ']')
            {
                int end = index - 1;
                int start = Math.Max(
                    s.LastIndexOf(':', end),
                    s.LastIndexOf(',', end)
                    );
                start = Math.Max(start,
                    Math.Max(s.LastIndexOf('{', end), s.LastIndexOf('[', end))
                    );
                start += 1;
                end += 1;

                string number = s.Substring(start, end - start);
                ExitNumber?.Invoke(number);

                --index;
                return null;
            }
            return parseNumber;
        }

        Parser ParseBoolean(string s, ref int index)
        {
            if (s[index] == ',' || s[index] == '}' || s[index] == ']')
            {
                int end = index - 1;
                int start = Math.Max(
                    Math.Max(s.LastIndexOf(':', end), s.LastIndexOf('[', end)),
                    Math.Max(s.LastIndexOf(',', end), s.LastIndexOf('{', end))) + 1;

                // The length runs up to index, the delimiter, so this cuts the same span
                // ParseNumber would.
                string result = s.Substring(start, index - start);
                ExitBoolean?.Invoke(result);

                --index;
                return null;
            }
            return parseBoolean;
        }

        Parser ParseString(string s, ref int index)
        {
            // ParseVariable consumed the opening quote, so the next quote closes the string, with
            // no escape handling. The closing quote is not stepped back. For an empty string start
            // is past end, neither trim moves, and the result is empty.
            if (s[index] == '"')
            {
                int end = index - 1;
                int start = s.LastIndexOf('"', end) + 1;
                Trim(s, ref start, ref end);
                Trim(s, ref start, ref end, '"');
                end += 1;

                string words = s.Substring(start, end - start);
                ExitString?.Invoke(words);

                return null;
            }
            return parseString;
        }

        Parser ParseNull(string s, ref int index)
        {
            // Only the first 'l' is awaited; the characters after it go to the enclosing state.
            if (s[index] == 'l')
            {
                ExitNull?.Invoke();
                return null;
            }
            return parseNull;
        }

        void Trim(string s, ref int start, ref int end, char ch = ' ')
        {
            while (start < end && s[start] == ch) start++;
            while (start < end && s[end] == ch) end--;
        }

        public void Parse(string content)
        {
            parser.Clear();
            parser.Push(parseVariable);

            for (int i = 0; i < content.Length; i++)
            {
                // An empty stack with text left means the top-level value already closed, so the
                // content is logged and the rest is ignored.
                if (parser.Count == 0)
                {
                    Logger.LogError(content);
                    Logger.LogError("Stack count == 0 !!");
                    break;
                }

                Parser next = parser.Peek().Invoke(content, ref i);
                // A state equal to the top means stay, so no state can push another instance of
                // itself directly.
                if (next != parser.Peek())
                {
                    if (next == null)
                    {
                        parser.Pop();
                    }
                    else
                    {
                        parser.Push(next);
                    }
                }
            }
            parser.Clear();
        }
    }
}
