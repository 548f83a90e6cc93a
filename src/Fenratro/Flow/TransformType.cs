/*
 * Kinds of transform operation: move, rotate or scale, numbered 0 to 2.
 */
namespace Fenratro.Flow
{
    public enum TransformType
    {
        Move,
        Rotate,
        Scale
    }
}
