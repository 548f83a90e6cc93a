/*
 * Two facing choices, Face and Back, numbered 0 and 1.
 */
namespace Fenratro.Flow
{
    public enum FaceType
    {
        Face,
        Back,
    }
}
