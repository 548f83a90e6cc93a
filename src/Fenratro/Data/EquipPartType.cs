/*
 * Parts that make up weapons and armor, all numbered implicitly in declaration order.
 */
using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// Values run Blade = 0 to Tail = 7, Lining = 8 to Bone = 10, and String = 11 to Bonus = 15;
    /// inserting a member renumbers every member after it.
    /// </summary>
    public enum EquipPartType
    {
        //武器部分
        [DisplayName("身")]
        Blade,
        [DisplayName("格")]
        Guard,
        [DisplayName("柄")]
        Hilt,
        [DisplayName("環")]
        Ring,
        [DisplayName("頭")]
        Head,
        [DisplayName("纓")]
        Tassel,
        [DisplayName("桿")]
        Staff,
        [DisplayName("尾")]
        Tail,
        //防具部分
        [DisplayName("襯")]
        Lining,
        [DisplayName("面")]
        Surface,
        [DisplayName("骨")]
        Bone,
        //暗器
        [DisplayName("弦")]
        String,
        [DisplayName("矢")]
        Arrow,
        [DisplayName("弓")]
        Bow,
        [DisplayName("塗毒")]
        Poison,
        [DisplayName("投爐")]
        Bonus
    }
}
