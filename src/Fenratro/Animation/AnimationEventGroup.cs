/*
 * Declares a class with no fields or methods, so it holds no state and does nothing.
 */
namespace Fenratro.Animation
{
    public class AnimationEventGroup
    {
    }
}
