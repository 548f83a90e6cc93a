/*
 * Input device kinds: Keyboard = 0, Joystick = 1, Mouse = 2.
 */
namespace Fenratro.Controller
{
    public enum InputType
    {
        Keyboard,
        Joystick,
        Mouse
    }
}
