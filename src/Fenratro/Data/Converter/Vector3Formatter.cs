/*
 * Serializes a Vector3 for MessagePack as a three-element array of 32-bit floats. Reading it back
 * reports the number of bytes consumed through readSize.
 */
using MessagePack;
using MessagePack.Formatters;
using System;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    public sealed class Vector3Formatter : IMessagePackFormatter<Vector3>
    {
        public int Serialize(ref byte[] bytes, int offset, Vector3 value, IFormatterResolver formatterResolver)
        {
            var startOffset = offset;

            // Each write returns the bytes it used, so offset moves past the header and the three
            // floats, and the difference is the total written.
            offset += MessagePackBinary.WriteFixedArrayHeaderUnsafe(ref bytes, offset, 3);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.x);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.y);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.z);
            return offset - startOffset;
        }

        public Vector3 Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            // Nil is rejected, because a Vector3 value cannot be null.
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                throw new InvalidOperationException("typecode is null, struct not supported");
            }

            var startOffset = offset;
            var len = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
            offset += readSize;

            float x = 0f;
            float y = 0f;
            float z = 0f;

            // Missing elements stay 0 and extra elements are skipped with ReadNextBlock. So [1, 2]
            // reads as (1, 2, 0), and a four-element array drops its fourth value.
            for (int i = 0; i < len; i++)
            {
                switch (i)
                {
                    case 0:
                        x = MessagePackBinary.ReadSingle(bytes, offset, out readSize);
                        break;
                    case 1:
                        y = MessagePackBinary.ReadSingle(bytes, offset, out readSize);
                        break;
                    case 2:
                        z = MessagePackBinary.ReadSingle(bytes, offset, out readSize);
                        break;
                    default:
                        readSize = MessagePackBinary.ReadNextBlock(bytes, offset);
                        break;
                }
                offset += readSize;
            }

            // readSize is reset to the whole span from the array header to the last element; this
            // is how far the caller must advance.
            readSize = offset - startOffset;
            return new Vector3(x, y, z);
        }
    }
}
