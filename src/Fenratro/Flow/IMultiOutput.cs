/*
 * Looks up one of several named IOutput values through a string indexer.
 */
namespace Fenratro.Flow
{
    public interface IMultiOutput
    {
        IOutput this[string name] { get; }
    }
}
