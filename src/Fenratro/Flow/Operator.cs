/*
 * Comparison operators with Chinese display names; GreaterThen is the zero default.
 */
using Fenratro.Utility;

namespace Fenratro.Flow
{
    public enum Operator
    {
        [DisplayName("大於")] GreaterThen,
        [DisplayName("等於")] Equal,
        [DisplayName("小於")] LessThen,
        [DisplayName("不等於")] NotEqual,
    }
}
