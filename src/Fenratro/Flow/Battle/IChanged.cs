/*
 * An undo contract that reports the changed property name and value as a tuple, plus a typed
 * ChangedValue.
 */
namespace Fenratro.Flow.Battle
{
    internal interface IUndo
    {
        void Undo();

        (string PropertyName, object Value) GetPropChangedValue();
    }

    internal interface IChanged<T> : IUndo
    {
        T ChangedValue { get; }
    }
}
