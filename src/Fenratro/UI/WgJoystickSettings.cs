/*
 * Declares a subclass of WgKeySettings that adds no members.
 */
namespace Fenratro.UI
{
    public class WgJoystickSettings : WgKeySettings
    {
    }
}
