/*
 * Kinds of condition checks, from None = 0 to Ask = 5; the default value is None.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum ConditionType
    {
        [DisplayName("無")]
        None,

        [DisplayName("人物數值(武功類)")]
        Property,

        [DisplayName("擁有的天賦點")]
        Talent,

        [DisplayName("道具物品")]
        InventoryItem,

        [DisplayName("擁有天賦類別總個數")]
        TalentType,

        [DisplayName("詢問")]
        Ask
    }
}
