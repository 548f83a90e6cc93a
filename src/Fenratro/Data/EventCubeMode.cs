/*
 * Event cube kinds: EventBox = 0, MouseEventBox = 1, LayoutBox = 2.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum EventCubeMode
    {
        EventBox,
        MouseEventBox,
        LayoutBox
    }
}
