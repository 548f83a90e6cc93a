/*
 * Links a value to an object, both passed untyped.
 */
namespace Fenratro.Data
{
    public interface ILinker
    {
        void Link(object obj, object value);
    }
}
