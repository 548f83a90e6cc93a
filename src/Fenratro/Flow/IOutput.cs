/*
 * Value sources in untyped and covariant typed forms, not linked by inheritance.
 */
namespace Fenratro.Flow
{
    public interface IOutput
    {
        object GetValue();
    }

    public interface IOutput<out T>
    {
        T GetValue();
    }
}
