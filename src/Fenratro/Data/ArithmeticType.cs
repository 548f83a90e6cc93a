/*
 * Whether a value is a Constant (0) or a Percent (1).
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum ArithmeticType
    {
        [DisplayName("常數")]
        Constant,

        [DisplayName("百分比")]
        Percent
    }
}
