/*
 * Reference origins numbered from zero, with None as the default.
 */
namespace Fenratro.Flow
{
    public enum ReferencePoint
    {
        None,
        Player,
        EventBox,
    }
}
