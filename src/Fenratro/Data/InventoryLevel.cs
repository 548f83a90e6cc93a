/*
 * Item quality tiers White = 0 to Purple = 3, then Special = 5, leaving 4 unnamed.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum InventoryLevel
    {
        [DisplayName("一般 (白色)")]
        White,

        [DisplayName("稀有 (綠色)")]
        Green,

        [DisplayName("卓越 (藍色)")]
        Blue,

        [DisplayName("超凡 (紫色)")]
        Purple,

        [DisplayName("專屬武器 (金色)")]
        Special = 5
    }
}
