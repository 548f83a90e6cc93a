/*
 * An untyped value you can get and set, paired with a Type that describes it.
 */
using System;

namespace Fenratro.Flow
{
    public interface IAccessor
    {
        object Value { get; set; }
        Type Type { get; }
    }
}
