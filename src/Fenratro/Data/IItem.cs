/*
 * Smallest item contract: only a string Id.
 */
namespace Fenratro.Data
{
    public interface IItem
    {
        string Id { get; }
    }
}
