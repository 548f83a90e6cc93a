/*
 * Item categories and subcategories, plus the times an item may be used. The top-level categories
 * take the single digits 1 to 8. Each subcategory is its category times 100 plus a running index,
 * so Sword_Weapon 103 sits under Weapon 1 and Cook_Book 314 sits under Book 3. Values from 1001 up
 * are grouping entries outside that scheme.
 */
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// Display names are Chinese category and subcategory paths split by a slash. The entries with
    /// no DisplayName are the bare categories, None and Money.
    /// </summary>
    public enum InventoryType
    {
        None = 0,
        /// <summary>
        /// Weapon subtypes run from 101 to 115, fifteen entries with no gaps.
        /// </summary>
        Weapon = 1,
        [DisplayName("武器/拳套")] Fist_Weapon = 101,
        [DisplayName("武器/綁腿")] Leg_Weapon = 102,
        [DisplayName("武器/劍")] Sword_Weapon = 103,
        [DisplayName("武器/刀")] Blade_Weapon = 104,
        [DisplayName("武器/槍")] Spear_Weapon = 105,
        [DisplayName("武器/棍")] Stick_Weapon = 106,
        [DisplayName("武器/暗器")] Arrow_Weapon = 107,
        [DisplayName("武器/弓箭")] Bow_Weapon = 108,
        [DisplayName("武器/匕首")] Dagger_Weapon = 109,
        [DisplayName("武器/扇")] Fan_Weapon = 110,
        [DisplayName("武器/筆")] Pen_Weapon = 111,
        [DisplayName("武器/鞭鐧")] Mace_Weapon = 112,
        [DisplayName("武器/簫")] Flute_Weapon = 113,
        [DisplayName("武器/琴")] Piano_Weapon = 114,
        [DisplayName("武器/其他")] Other_Weapon = 115,

        /// <summary>
        /// Armor has only three subtypes, 201 to 203.
        /// </summary>
        Armor = 2,
        [DisplayName("防具/護甲")] Cloth_Armor = 201,
        [DisplayName("防具/飾品")] Jewelry_Armor = 202,
        [DisplayName("防具/時裝")] Fashion_Armor = 203,

        Book = 3,
        [DisplayName("秘笈/搏擊")] Fight_Book = 301,
        [DisplayName("秘笈/劍法")] Sword_Book = 302,
        [DisplayName("秘笈/刀法")] Blade_Book = 303,
        [DisplayName("秘笈/槍棍")] Spear_Book = 304,
        [DisplayName("秘笈/箭器")] Arrow_Book = 305,
        [DisplayName("秘笈/短兵")] Short_Book = 306,
        [DisplayName("秘笈/內功")] Neigong_Book = 307,
        [DisplayName("秘笈/輕功")] Qinggong_Book = 308,
        [DisplayName("秘笈/醫書")] Doctor_Book = 309,
        [DisplayName("秘笈/毒經")] Poison_Book = 310,
        [DisplayName("秘笈/樂曲")] Music_Book = 311,
        [DisplayName("秘笈/偷竊")] Steal_Book = 312,
        [DisplayName("秘笈/鍛造")] Forge_Book = 313,
        [DisplayName("秘笈/烹飪")] Cook_Book = 314,
        [DisplayName("秘笈/馴獸")] Animal_Book = 315,
        [DisplayName("秘笈/機關")] Gear_Book = 316,
        [DisplayName("秘笈/辯才")] Talk_Book = 317,
        [DisplayName("秘笈/特殊")] Special_Book = 318,

        /// <summary>
        /// MixedDrug 403 is a Medicine subtype by its value, even though its name has no _Medicine
        /// suffix.
        /// </summary>
        Medicine = 4,
        [DisplayName("丹藥/藥品")] Drug_Medicine = 401,
        [DisplayName("丹藥/藥材")] Herbs_Medicine = 402,
        [DisplayName("丹藥/混合藥")] MixedDrug = 403,

        Poison = 5,
        [DisplayName("毒物/塗抹型毒藥")] Smear_Poison = 501,
        [DisplayName("毒物/投擲型毒藥")] Throw_Poison = 502,
        [DisplayName("毒物/毒蟲")] Worm_Poison = 503,
        [DisplayName("毒物/毒草")] Grass_Poison = 504,
        [DisplayName("毒物/塗抹型劇毒")] Smear_HardPosion = 505,
        [DisplayName("毒物/劇毒草")] Grass_HardPosion = 506,

        Food = 6,
        [DisplayName("食物/菜餚")] Cuisine_Food = 601,
        [DisplayName("食物/酒")] Wine_Food = 602,
        [DisplayName("食物/茶")] Tea_Food = 603,
        [DisplayName("食物/水果")] Fruit_Food = 604,
        [DisplayName("食物/肉")] Meat_Food = 605,
        [DisplayName("食物/蔬菜")] Vegetable_Food = 606,

        Forge = 7,
        [DisplayName("鍛造材料/礦石")] Stone_Forge = 701,
        [DisplayName("鍛造材料/木材")] Wood_Forge = 702,
        [DisplayName("鍛造材料/投爐")] Bonus_Forge = 703,
        [DisplayName("鍛造材料/皮革")] Leather_Forge = 704,
        [DisplayName("鍛造材料/布帛")] Silk_Forge = 705,
        [DisplayName("鍛造材料/筋")] Muscle_Forge = 706,
        [DisplayName("鍛造材料/火藥")] Gunpowder_Forge = 707,
        [DisplayName("鍛造材料/黑血蛛毒")] SpiderBlood_Forge = 708,
        [DisplayName("鍛造材料/斷魂蜈蚣毒")] CentipedeBlood_Forge = 709,
        [DisplayName("鍛造材料/蝮蛇劇毒")] SnakePoison_Forge = 710,
        [DisplayName("鍛造材料/烈蠍毒")] ScorpionPoison_Forge = 711,

        /// <summary>
        /// Stuff subtypes run from 801 to 813. Currency_Stuff 813 is a different value from the
        /// standalone Money 901.
        /// </summary>
        Stuff = 8,
        [DisplayName("雜物/任務類道具")] Task_Stuff = 801,
        [DisplayName("雜物/機關")] Gear_Stuff = 802,
        [DisplayName("雜物/古玩")] Antique_Stuff = 803,
        [DisplayName("雜物/書法")] Write_Stuff = 804,
        [DisplayName("雜物/繪畫")] Paint_Stuff = 805,
        [DisplayName("雜物/樂曲")] Piano_Stuff = 806,
        [DisplayName("雜物/棋譜棋具")] Chess_Stuff = 807,
        [DisplayName("雜物/花卉")] Flower_Stuff = 808,
        [DisplayName("雜物/黑市商品")] Swag_Stuff = 809,
        [DisplayName("雜物/佛經")] Buddha_Stuff = 810,
        [DisplayName("雜物/其他")] Other_Stuff = 811,
        [DisplayName("雜物/奇書")] LegendaryBook_Stuff = 812,
        [DisplayName("雜物/貨幣")] Currency_Stuff = 813,

        /// <summary>
        /// Money 901 has the shape of a subtype, but no category 9 is declared, so dividing it by
        /// 100 gives 9, which matches no member.
        /// </summary>
        Money = 901,

        /// <summary>
        /// 食物(飲料)+丹藥
        /// </summary>
        [DisplayName("(程式用)/丹藥食物")] Medicine_Food = 1001,

        /// <summary>
        /// Like Medicine_Food 1001 above it, this is a grouping value outside the per-category
        /// numbering.
        /// </summary>
        [DisplayName("(程式用)/毒物鍛造")] Poison_Forge = 1002,

        /// <summary>
        /// QuestStuff 1003 is a different value from Task_Stuff 801, so a check against one does
        /// not match the other.
        /// </summary>
        [DisplayName("(程式用)/任務物品")] QuestStuff = 1003,

        /// <summary>
        /// This is a single value, not a bitwise union: OR-ing Weapon 1 and Armor 2 gives 3, which
        /// is Book.
        /// </summary>
        [DisplayName("(程式用)/裝備")] Weapon_Armor = 1004
    }

    /// <summary>
    /// All is 3, which equals Normal 1 OR Battle 2 bitwise, and FromWorldmap takes the next bit, 4.
    /// The enum carries no Flags attribute.
    /// </summary>
    public enum InventoryUseTime
    {
        /// <summary>
        /// Zero, so an unset use time reads as None.
        /// </summary>
        None = 0,
        /// <summary>
        /// 非戰斗時間可用
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 戰斗時間可用
        /// </summary>
        Battle = 2,
        /// <summary>
        /// 任何時間可用
        /// </summary>
        All = 3,
        /// <summary>
        /// 由大地圖使用
        /// </summary>
        FromWorldmap = 4,
    }
}
