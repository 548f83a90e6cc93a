/*
 * Bit flags: AllPrimitive is 0b0011, which combines both primitive bits, and All is 0b0111, which
 * adds UnityObject.
 */
using System;

namespace Fenratro.Flow
{
    [Flags]
    public enum TypeConstraint
    {
        None = 0b0000,
        Primitive = 0b0001, //原始
        UnityPrimitive = 0b0010, //原始(unity物件)
        UnityObject = 0b0100, //實體物件
        AllPrimitive = 0b0011,
        All = 0b0111,
    }
}
