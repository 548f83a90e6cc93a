using Enums.NET;

namespace Fenratro.Data
{
    public enum EventCubeMode
    {
        EventBox,
        MouseEventBox
    }
}
