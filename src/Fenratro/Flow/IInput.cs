/*
 * Value sinks in untyped and typed forms; IInput<T> does not extend IInput.
 */
namespace Fenratro.Flow
{
    public interface IInput
    {
        void SetValue(object obj);
    }

    public interface IInput<T>
    {
        void SetValue(T obj);
    }
}
