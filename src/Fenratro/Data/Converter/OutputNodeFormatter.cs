/*
 * MessagePack formatter that stores an OutputNode as a single string. Serialize uses
 * OutputNodeConvert's text form, and Deserialize parses it back with FastOutputNodeConvert. The
 * result is null when the parsed node is not a T.
 */
using System;
using MessagePack;
using MessagePack.Formatters;

using Fenratro.Data.Converter.NodeParser;
using Fenratro.Flow;

namespace Fenratro.Data.Converter
{
	public class OutputNodeFormatter<T> : IMessagePackFormatter<T> where T : OutputNode
	{
		public T Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
		{
			if (MessagePackBinary.IsNil(bytes, offset))
			{
				// A nil marker occupies exactly one byte.
				readSize = 1;
				return null;
			}

			var line = MessagePackBinary.ReadString(bytes, offset, out readSize);

			OutputNode node = FastOutputNodeConvert.Deserialize(line, false);

			return node as T;
		}

		public int Serialize(ref byte[] bytes, int offset, T value, IFormatterResolver formatterResolver)
		{
			if (value == null)
			{
				return MessagePackBinary.WriteNil(ref bytes, offset);
			}

			string line = OutputNodeConvert.Serialize(value);

			var len = MessagePackBinary.WriteString(ref bytes, offset, line);

			return len;
		}
	}
}
