/*
 * A choice of sort direction, with Max as the zero default.
 */
namespace Fenratro.Flow
{
    public enum SortMode
    {
        Max,
        Min,
    }
}
