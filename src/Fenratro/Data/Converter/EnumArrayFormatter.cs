/*
 * Serializes EnumArray containers as MessagePack maps keyed by enum member names. Serialize writes
 * only entries that are non-null and differ from default(TValue), and it counts them first so the
 * map header matches. Deserialize parses each name back into a TKey, stores the value, then fills
 * every null slot from CreateDefaultValue. The two-parameter subclass binds TArray to plain
 * EnumArray. CharacterPropertyArrayFormatter overrides CreateDefaultValue so that missing
 * properties come back as new Property objects instead of null.
 */
using System;
using MessagePack;
using MessagePack.Formatters;
using EnumsNET;
using Fenratro.Utility;

namespace Fenratro.Data.Converter
{
	/// <summary>
	/// <see href="https://github.com/neuecc/MessagePack-CSharp#object-serialization"> SerializationBehavior </see> 
	/// </summary>
	public class EnumArrayFormatter<TKey, TValue, TArray> : IMessagePackFormatter<TArray>, IMessagePackFormatter
		where TKey : struct, IConvertible, IComparable, IFormattable
		where TArray : EnumArray<TKey, TValue>, new()
	{
		public virtual TArray Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
		{
			// A nil marker takes one byte, so readSize is 1 and the whole array is null.
			if (MessagePackBinary.IsNil(bytes, offset))
			{
				readSize = 1;
				return null;
			}

			var startOffset = offset;
			var length = MessagePackBinary.ReadMapHeader(bytes, offset, out readSize);
			var array = new TArray();
			var formatter = formatterResolver.GetFormatterWithVerify<TValue>();

			offset += readSize;
			for (int i = 0; i < length; i++)
			{
				var name = MessagePackBinary.ReadString(bytes, offset, out readSize);
				offset += readSize;

				var value = formatter.Deserialize(bytes, offset, formatterResolver, out readSize);
				offset += readSize;

				object enumValue;
				// A name that matches no TKey member is still read, so the offset advances past
				// it, but its value is dropped without an error.
				if (EnumsNET.Enums.TryParse(typeof(TKey), name, out enumValue))
				{
					array[(TKey)enumValue] = value;
				}
			}

			// Keys absent from the map leave their slots null. The base CreateDefaultValue returns
			// default(TValue), which keeps reference types null, while
			// CharacterPropertyArrayFormatter puts in a new Property.
			for (int i = 0; i < array.Count; i++)
			{
				if (array[i] == null)
				{
					array[i] = CreateDefaultValue();
				}
			}

			// readSize was reused for each element, so it is reset here to the total bytes
			// consumed since startOffset.
			readSize = offset - startOffset;
			return array;
		}

		public virtual int Serialize(ref byte[] bytes, int offset, TArray value, IFormatterResolver formatterResolver)
		{
			if (value == null)
			{
				return MessagePackBinary.WriteNil(ref bytes, offset);
			}

			var startOffset = offset;
			// The header count must equal the number of pairs the loop below writes, and both use
			// the same non-null, non-default test. For example, int values [5, 0, 7] give a count
			// of 2, and only the first and third entries are written.
			var count = GetCountWithValue(value);
			var formatter = formatterResolver.GetFormatterWithVerify<TValue>();

			offset += MessagePackBinary.WriteMapHeader(ref bytes, offset, count);

			var enumValues = EnumCacheFor<TKey>.Members;
			for (var i = 0; i < enumValues.Count; i++)
			{
				var d = value[enumValues[i].value];
				if (d != null && !d.Equals(default(TValue)))
				{
					offset += MessagePackBinary.WriteString(ref bytes, offset, enumValues[i].name);
					offset += formatter.Serialize(ref bytes, offset, d, formatterResolver);
				}
			}

			return offset - startOffset;
		}

		protected virtual TValue CreateDefaultValue()
		{
			return default(TValue);
		}

		private int GetCountWithValue(TArray array)
		{
			var res = 0;
			for (int i = 0; i < array.Count; i++)
			{
				if (array[i] != null)
				{
					var value = array[i];
					if (!value.Equals(default(TValue)))
					{
						res++;
					}
				}
			}
			return res;
		}
	}

	/// <summary>
	/// <see href="https://github.com/neuecc/MessagePack-CSharp#object-serialization"> SerializationBehavior </see> 
	/// </summary>
	public class EnumArrayFormatter<TKey, TValue> : EnumArrayFormatter<TKey, TValue, EnumArray<TKey, TValue>>
		where TKey : struct, IConvertible, IComparable, IFormattable
	{
	}

	public class CharacterPropertyArrayFormatter : EnumArrayFormatter<CharacterProperty, Property, CharacterPropertyArray>
	{
		protected override Property CreateDefaultValue()
		{
			return new Property();
		}
	}
}
