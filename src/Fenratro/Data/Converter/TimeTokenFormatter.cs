/*
 * MessagePack formatter for TimeToken. Deserialize reads a 32-bit integer, setting readSize, and
 * then throws NotSupportedException; Serialize writes no bytes and returns 0.
 */
using System;
using MessagePack;
using MessagePack.Formatters;
using Fenratro.Features;

namespace Fenratro.Data.Converter
{
	public class TimeTokenFormatter : IMessagePackFormatter<TimeToken>
	{
		public TimeToken Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
		{
			MessagePackBinary.ReadInt32(bytes, offset, out readSize);
			throw new NotSupportedException();
		}

		public int Serialize(ref byte[] bytes, int offset, TimeToken value, IFormatterResolver formatterResolver)
		{
			var startOffset = offset;
			return offset - startOffset;
		}
	}
}
