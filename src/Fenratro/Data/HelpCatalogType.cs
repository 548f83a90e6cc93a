using EnumsNET;

namespace Fenratro.Data
{
    public enum HelpCatalogType
    {
        /// <summary>
        /// Game
        /// </summary>
        Game = 1,

        /// <summary>
        /// Game_Control
        /// </summary>
        Game_Control = 101,//操作按鍵

        /// <summary>
        /// Game_Time
        /// </summary>
        Game_Time = 102,//計時系統(遊玩時間、遊戲時間、劇情時間)
        
        /// <summary>
        /// Game_Interact
        /// </summary>
        Game_Interact = 103,//互動系統(劇情對話、樹化涉圖、內功闖關、武學/物品說明書)

        /// <summary>
        /// Game_Convenience
        /// </summary>
        Game_Convenience = 104,//便利系統(採集、偷竊、快捷栏、鍛造、自動戰斗先制、截圖)

        /// <summary>
        /// Game_Teammate
        /// </summary>
        Game_Teammate = 105,//同伴系統(阻塞地區行動、趕出隊伍、立即入隊、戰斗支持、道德測試、學習天赋、提升等级、武功资質、急速冷卻點數)

        Game_Store = 106,//民生系統(地图、地点、商店)

        Game_Achievement = 107,

        Game_Alchemy = 108,//煉金系統

        Game_Difficulty = 109,//遊戲難度

        Game_Hearsay = 110,//小道消息

        /// <summary>
        /// Character
        /// </summary>
        Character = 2,

        /// <summary>
        /// Character_NormalProperty
        /// </summary>
        Character_NormalProperty = 201,

        /// <summary>
        /// Character_SkillProperty
        /// </summary>
        Character_SkillProperty = 202,

        /// <summary>
        /// Character_Debuffer
        /// </summary>
        Character_Debuffer = 203,//影響系統(屬性、狀態、特效)

        /// <summary>
        /// Character_Equip
        /// </summary>
        Character_Equip = 204,//裝備系統(武器、防具、秘笈、時裝、飾品)

        Character_Nickname = 205,

        /// <summary>
        /// Skill
        /// </summary>
        Skill = 3,

        /// <summary>
        /// Skill_SkillMode
        /// </summary>
        Skill_SkillMode = 301,//武學操作(解鎖、升級)方式

        Skill_SkillBook = 302,//武學說明書
        
        /// <summary>
        /// Skill_SkillType
        /// </summary>
        Skill_SkillType = 303,//武學分類(生命、法力、資質)

        /// <summary>
        /// Skill_SkillInfo
        /// </summary>
        Skill_SkillInfo = 304,//武學資訊(範圍、威力、影響)

        /// <summary>
        /// Talent
        /// </summary>
        Talent = 4,

        /// <summary>
        /// Talent_TalentMode
        /// </summary>
        Talent_TalentMode = 401,

        /// <summary>
        /// Talent_TalentType
        /// </summary>
        Talent_TalentType = 402,//(真气、Body、Yin/Yun、Wudao)

        /// <summary>
        /// QuestMap
        /// </summary>
        QuestMap = 5,//地圖/事件系統

        /// <summary>
        /// QuestMap_Map
        /// </summary>
        QuestMap_Map = 501,//地圖操作

        /// <summary>
        /// QuestMap_Quest
        /// </summary>
        QuestMap_Quest = 502,//事件操作

        /// <summary>
        /// QuestMap_Teleproter
        /// </summary>
        QuestMap_Teleproter = 503,//傳送點

        /// <summary>
        /// QuestMap_Tool
        /// </summary>
        QuestMap_Tool = 504,//尋寶鼠、透視鏡、記事本

        /// <summary>
        /// Battle
        /// </summary>
        Battle = 6,

        /// <summary>
        /// Battle_BattleMode
        /// </summary>
        Battle_BattleMode = 601,//回合制、智能ai、连续行动、伤害结算

        /// <summary>
        /// Battle_BattleProperty
        /// </summary>
        Battle_BattleProperty = 602,//ui图标、生命值、法力值、战斗次序

        /// <summary>
        /// Battle_Debuffer
        /// </summary>
        Battle_Debuffer = 603,//战斗词条(玩法)

        /// <summary>
        /// Battle_Helper
        /// </summary>
        Battle_Helper = 604,//辅助手段(移动距离、攻击范围)

        /// <summary>
        /// Blacksmith
        /// </summary>
        Blacksmith = 7,

        /// <summary>
        /// Blacksmith_Forge
        /// </summary>
        Blacksmith_Forge = 701,//铁匠系统(锻造、淬火、重铸、分解)
        Blacksmith_Quench = 702,
        Blacksmith_Repair = 703,
        Blacksmith_Decompose = 704,
        Blacksmith_Reforge = 705,

        /// <summary>
        /// Inventory
        /// </summary>
        Inventory = 8,

        /// <summary>
        /// Inventory_Weapon
        /// </summary>
        Inventory_Weapon = 801,

        /// <summary>
        /// Inventory_Armor
        /// </summary>
        Inventory_Armor = 802,

        /// <summary>
        /// Inventory_DrugFood
        /// </summary>
        Inventory_DrugFood = 803,

        /// <summary>
        /// Inventory_Posion
        /// </summary>
        Inventory_Posion = 804,

        /// <summary>
        /// Inventory_Forge
        /// </summary>
        Inventory_Forge = 805,

        /// <summary>
        /// Inventory_Stuff
        /// </summary>
        Inventory_Stuff = 806,
    }
}
