using EnumsNET;

namespace Fenratro.Data
{
    /// <summary>
    /// 能進裝備欄裡的紀錄
    /// </summary>
    public enum EquipType
    {
        /// <summary>
        /// 此腳色的主要武器
        /// </summary>
        [DisplayName("主要武器")]
        MajorWeapon = 1,

        /// <summary>
        /// 此腳色的副武器
        /// </summary>
        [DisplayName("副武器")]
        MinorWeapon = 2,

        /// <summary>
        /// 此腳色的貼身護具
        /// </summary>
        [DisplayName("貼身護具")]
        Cloth = 3,

        /// <summary>
        /// 此腳色的飾品
        /// </summary>
        [DisplayName("飾品")]
        Jewelry = 4,

        /// <summary>
        /// 秘笈
        /// </summary>
        [DisplayName("秘笈")]
        Book = 5,

        /// <summary>
        /// 時裝
        /// </summary>
        [DisplayName("時裝")]
        Fashion = 6,
    }
}
