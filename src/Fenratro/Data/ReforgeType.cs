/*
 * Reforge modes, numbered implicitly from zero in declaration order.
 */
namespace Fenratro.Data
{
    public enum ReforgeType
    {
        Hurt,
        Buff,
        Average
    }
}
