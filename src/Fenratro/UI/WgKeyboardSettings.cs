/*
 * Keyboard variant of WgKeySettings, adding nothing to its behavior.
 */
namespace Fenratro.UI
{
    public class WgKeyboardSettings : WgKeySettings
    {
    }
}
