/*
 * Direction of a change: None = 0, Up = 1, Down = 2.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum InteractTriggerType
    {
        [DisplayName("無")]
        None,

        [DisplayName("上升")]
        Up,

        [DisplayName("下降")]
        Down
    }
}
