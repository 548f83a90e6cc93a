/*
 * Graph nodes that test game state and change flags: condition nodes answer GetValue with true or
 * false from quests, inventory, money, time, play days, area friendliness, random rolls, alchemy
 * recipes, NPC level, equipment, properties, skills, talents and teammates, while the flag actions
 * write integers to the global Blackboard or to an NPC's own flag table. Shared abstract bases
 * hold the input fields and lookup helpers, and each concrete node overrides GetValue, GetCount or
 * GetFlag to supply the value being tested. Many nodes return false, 0 or int.MinValue when
 * Application.isPlaying is false or when the target entity, component or entry is missing. Flags
 * written by the setter nodes are the same keys that the checker nodes and CheckAlchemyAction read
 * back.
 */
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using Artemis;
using Artemis.Blackboard;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Fenratro.Flow
{
    #region Condition
    /// <summary>
    /// Base for skill checks: subclasses supply the character lookup or aggregation, and learned
    /// decides whether the node passes when the skill is present (true) or absent (false).
    /// </summary>
    public abstract class CheckSkillAction : ConditionNode
    {
        [InputField("NPC ID (檢查隊伍中就不用填)")]
        public string npcId = null;
        [InputField("技能ID")]
        public string skillId = null;
        [InputField("有")]
        public bool learned = true;

        /// <summary>
        /// A missing character fails the check whatever learned is set to, so "has not learned"
        /// does not pass for an NPC that cannot be found.
        /// </summary>
        public override bool GetValue()
        {
            var data = GetCharacterData(npcId);

            if (data == null)
            {
                return false;
            }

            return IsSkillLearned(data);
        }

        /// <summary>
        /// An empty npcId reads the ICharacter stored as a graph variable, the player tag (matched
        /// case-insensitively) reads the player entity, and any other id is looked up as an entity;
        /// the null-conditional calls yield null when the CharacterData component is missing.
        /// </summary>
        protected virtual ICharacter GetCharacterData(string npcId)
        {
            if (npcId.IsNullOrEmpty())
            {
                return Graph.GetVariable<ICharacter>();
            }
            else if (npcId.Equals(GameConfig.PlayerTag, StringComparison.CurrentCultureIgnoreCase))
            {
                return Game.EntityManager.GetPlayerEntity().GetComponent<CharacterData>()?.Character;
            }
            else
            {
                return Game.EntityManager.GetComponent<CharacterData>(npcId)?.Character;
            }
        }

        /// <summary>
        /// Scans every group in the skill tree's LearnedSkill and stops at the first group whose
        /// ClickedNodes contains skillId; the result is true exactly when learned equals the found
        /// state, so with learned false a character lacking the skill passes.
        /// </summary>
        protected bool IsSkillLearned(ICharacter characterData)
        {
            if (characterData == null)
            {
                Logger.LogError("CharacterData不存在");
                return false;
            }

            var isLearned = false;

            foreach (var learnedSkill in characterData.SkillTree.LearnedSkill)
            {
                var record = learnedSkill.Value.ClickedNodes.Exists(id => id == skillId);

                if (record)
                {
                    isLearned = true;
                    break;
                }
            }

            return
                   (learned && isLearned) ||
                   (!learned && !isLearned) ;
        }

        /// <summary>
        /// Reads the IsExpert flag of the skill tree entry for skillId; any exception from the
        /// lookup, such as the skill never being learned, is logged and treated as not expert, so
        /// the node then returns true only when learned is false.
        /// </summary>
        protected bool IsSkillExpert(ICharacter characterData)
        {
            if (characterData == null)
            {
                Logger.LogError("CharacterData不存在");
                return false;
            }

            try
            {
                var isExpert = characterData.SkillTree[skillId].IsExpert;

                return
                    (learned && isExpert) ||
                    (!learned && !isExpert);
            }
            catch (Exception)
            {
                Logger.LogError($"NPC {npcId}根本沒學{skillId}，所以算是沒精通");
                return !learned;
            }
        }
    }
    /// <summary>
    /// Base for talent checks; unlike the skill base, an empty npcId yields no character, so the
    /// concrete talent nodes fail when the id is left blank.
    /// </summary>
    public abstract class CheckTalentAction : ConditionNode
    {
        [InputField("NPC ID (檢查隊伍中就不用填)")]
        public string npcId = null;

        protected virtual CharacterData GetCharacterData(string npcId)
        {
            if (npcId.IsNullOrEmpty())
            {
                return null;
            }
            else if (npcId.Equals(GameConfig.PlayerTag, StringComparison.CurrentCultureIgnoreCase))
            {
                return Game.EntityManager.GetPlayerEntity().GetComponent<CharacterData>();
            }
            else
            {
                return Game.EntityManager.GetComponent<CharacterData>(npcId);
            }
        }

        /// <summary>
        /// True when the presence of talentNodeId in ClickedNodes matches isLearned; for example a
        /// recorded node with isLearned false gives false.
        /// </summary>
        protected bool IsTalentLearned(CharacterData characterData, string talentNodeId, bool isLearned)
        {
            if (characterData == null)
            {
                Logger.LogError("CharacterData不存在");
                return false;
            }

            var record = characterData.TalentData.ClickedNodes.Exists(id => id == talentNodeId);

            return
                (record && isLearned) ||
                (!record && !isLearned);
        }

        /// <summary>
        /// Counts every clicked talent node across all talent types; a missing character counts as
        /// 0 after logging.
        /// </summary>
        protected int GetAllLearnedCount(CharacterData characterData)
        {
            if (characterData == null)
            {
                Logger.LogError("CharacterData不存在");
                return 0;
            }

            return characterData.TalentData.ClickedNodes.Count;
        }

        /// <summary>
        /// Delegates the per-type count to TalentData; a missing character is logged and counted as
        /// 0.
        /// </summary>
        protected int GetNodeCount(CharacterData characterData, TalentType type)
        {
            if (characterData == null)
            {
                Logger.LogError("CharacterData不存在");
                return 0;
            }
            return characterData.TalentData.GetNodeCount(type);
        }

        /// <summary>
        /// Expertise means every node of the given talent tree type is learned, as reported by
        /// IsTreeNodeAllLearned; the result is true when that matches isExpert.
        /// </summary>
        protected bool IsExpert(CharacterData characterData, TalentType type, bool isExpert)
        {
            if (characterData == null)
            {
                Logger.LogError("CharacterData不存在");
                return false;
            }

            var record = characterData.TalentData.IsTreeNodeAllLearned(type);

            return
                (record && isExpert) ||
                (!record && !isExpert);
        }
    }
    #endregion

    #region Action
    /// <summary>
    /// Passes when questId is (checkExist true) or is not (checkExist false) in the quest list for
    /// the chosen state.
    /// </summary>
    [Description("條件/一般/檢查任務")]
    public class QuestCondition : ConditionNode
    {
        [InputField("任務 ID", true)]
        public string questId;

        [InputField("任務狀態", true)]
        public QuestState state;

        [InputField("是否存在", true)]
        public bool checkExist;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // Starts as the answer for a missing list: with no list for this state the quest
            // cannot be in it, so only the "not exist" form passes.
            bool result = checkExist ? false : true;

            EventBasedList<string> list = Game.PlayData.Quest[state];

            if (list == null)
            {
                return result;
            }

            // Example: questId present with checkExist true gives true; present with checkExist
            // false is inverted to false below.
            result = list.Contains(questId);

            if (!checkExist)
            {
                result = !result;
            }

            return result;
        }

        public override string ToString()
        {
            return $"任務 {questId ?? "NULL"} {(checkExist ? string.Empty : "不")} 存在於 {state} 中";
        }
    }
    /// <summary>
    /// Compares the player's total held amount of one item id with count using the chosen operator.
    /// </summary>
    [Description("條件/一般/檢查物品數量")]
    public class CheckInventoryCountAction : ConditionNode
    {
        [InputField("物品ID")]
        public string inventoryId;

        [InputField("比較方式")]
        public Operator op;

        [InputField("數量")]
        public int count;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // Only null is rejected here; an empty string still goes through the search and simply
            // matches no items.
            if (inventoryId == null)
            {
                return false;
            }

            Inventory inventory = Game.PlayData.PlayerInventory;
            // Every inventory entry with this item id is gathered, and CheckCount turns those
            // entries into a single total before the comparison.
            List<InventoryEx> items = inventory.FindAll(x => x.ItemId == inventoryId);

            int inventoryCount = inventory.CheckCount(items);
            // Example: 5 held, op GreaterThen, count 3 gives true; Equal with count 5 also gives
            // true. Operator values without a case give false.
            switch (op)
            {
                case Operator.GreaterThen:
                    return inventoryCount > count;
                case Operator.Equal:
                    return inventoryCount == count;
                case Operator.LessThen:
                    return inventoryCount < count;
                case Operator.NotEqual:
                    return inventoryCount != count;
                default:
                    return false;
            }
        }

        public override string ToString()
        {
            return $"檢查物品數量 {inventoryId ?? "NULL"} {op} {count}";
        }
    }
    /// <summary>
    /// Compares the player's Money property with value through the comparison logic of
    /// CheckCountCondition.
    /// </summary>
    [Description("條件/一般/檢查遊戲金錢")]
    public class CheckMoneyAction : CheckCountCondition
    {
        protected override int GetCount()
        {
            return Game.PlayData.Player.Data[CharacterProperty.Money].Value;
        }

        public override string ToString()
        {
            return $"檢查 遊戲金錢  {op} {value}";
        }
    }
    /// <summary>
    /// Passes when the current hour lies in the half-open range from start up to but not including
    /// end.
    /// </summary>
    [Description("條件/一般/檢查時間")]
    public class TimeCondition : ConditionNode
    {
        [InputField("開始時間", true)]
        public int start;

        [InputField("結束時間", true)]
        public int end;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            ITimeSystem timeSystem = Game.Time;

            // Without a time system the node fails rather than throwing.
            if (timeSystem != null)
            {
                var current = timeSystem.CurrentTime;

                // Example: start 8 and end 18 pass at hour 8 and hour 17 but not at hour 18; when
                // start is not below end, as with 22 and 2, no hour satisfies both tests.
                if (start <= current.Hour && current.Hour < end)
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return $"檢查時間介於 {start} 至 {end} 間";
        }
    }
    /// <summary>
    /// Compares the number of days played since the start of the game with days.
    /// </summary>
    [Description("條件/一般/檢查遊玩天數")]
    public class CheckPlayingDaysCondition : ConditionNode
    {
        [InputField("比較方式")]
        public Operator op;

        [InputField("天數")]
        public int days;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // A negative day count fails for every operator, including NotEqual.
            if (days < 0)
            {
                return false;
            }


            int current = Game.PlayData.DaysFromBeginning;
            switch (op)
            {
                case Operator.GreaterThen:
                    return current > days;
                case Operator.Equal:
                    return current == days;
                case Operator.LessThen:
                    return current < days;
                case Operator.NotEqual:
                    return current != days;
                default:
                    return false;
            }
        }

        public override string ToString()
        {
            return $"檢查遊玩天數 {op}第{days}天";
        }
    }
    /// <summary>
    /// Tests the player's friendliness value for one area through CheckCountCondition.
    /// </summary>
    [Description("條件/一般/檢查區域友好度")]
    public class CheckAreaFriendlyAction : CheckCountCondition
    {
        [InputField("區域")]
        public Area area;

        protected override int GetCount()
        {
            // An area with no recorded value reports int.MinValue, the smallest int, which sits
            // below every stored friendliness value.
            if (!Game.PlayData.AreaFriendly.ContainsKey(area))
            {
                return int.MinValue;
            }

            return Game.PlayData.AreaFriendly[area];
        }

        public override string ToString()
        {
            return $"檢查 區域友好度 {area} {op} {value}";
        }
    }
    /// <summary>
    /// Random gate: probability is read as a percentage.
    /// </summary>
    [Description("條件/一般/機率")]
    public class ProbabilityAction : ConditionNode
    {
        [InputField("條件通過的機率 0 ~ 100%")]
        public float probability;

        public override bool GetValue()
        {
            // Random.value lies in 0 to 1, so the scaled roll lies in 0 to 100; probability 30
            // passes on rolls below 30, 0 never passes and any value above 100 always passes.
            return UnityEngine.Random.value * 100 < probability;
        }

        public override string ToString()
        {
            return $"通過機率 : " + probability;
        }
    }
    /// <summary>
    /// Checks whether the player knows a recipe; each recipe type has its own sources of knowledge
    /// and isLearned chooses whether knowing or not knowing passes.
    /// </summary>
    [Description("條件/一般/檢查配方")]
    public class CheckAlchemyAction : ConditionNode
    {
        [InputField("配方類型")]
        public AlchemyType type = AlchemyType.Drug;

        [InputField("配方ID")]
        public string formulaId;

        [InputField("有學")]
        public bool isLearned = true;

        public override bool GetValue()
        {
            // An empty formula id fails even when isLearned is false.
            if (formulaId.IsNullOrEmpty())
            {
                return false;
            }

            switch (type)
            {
                case AlchemyType.Drug:
                    // Drug recipes count as known if either the Drug_ blackboard flag is set or
                    // the id appears among the player's learned skill nodes.
                    bool drugResult = CheckBlackboard(formulaId, AlchemyType.Drug) || CheckSkill(formulaId);
                    return
                        (drugResult && isLearned) ||
                        (!drugResult && !isLearned);
                case AlchemyType.Poison:
                    // Poison recipes are known only through the skill tree.
                    bool poisonResult = CheckSkill(formulaId);
                    return
                        (poisonResult && isLearned) ||
                        (!poisonResult && !isLearned);
                case AlchemyType.Cook:
                    // Cook recipes are known only through the Cook_ blackboard flag.
                    bool cookResult = CheckBlackboard(formulaId, AlchemyType.Cook) ;
                    return
                        (cookResult && isLearned) ||
                        (!cookResult && !isLearned);
                case AlchemyType.Forge:
                    // Forge recipes are known from the ForgeItem's own AlreadyLearned field or,
                    // failing that, its Forge_ flag.
                    bool forgeResult = CheckForge(formulaId);
                    return
                        (forgeResult && isLearned) ||
                        (!forgeResult && !isLearned);
                default:
                    Logger.LogError($"檢查配方的類型超過列舉範圍：{type}");
                    return false;
            }
        }

        /// <summary>
        /// Builds the flag key as the type prefix plus the id, for example Cook_ followed by the
        /// formula id, and treats the recipe as known only when that entry equals exactly 1; a
        /// value of 2 does not count.
        /// </summary>
        private bool CheckBlackboard(string formulaId, AlchemyType type)
        {
            string key = string.Empty;

            switch (type)
            {
                case AlchemyType.Drug:
                    key = $"Drug_" + formulaId;
                    break;
                case AlchemyType.Cook:
                    key = $"Cook_" + formulaId;
                    break;
                case AlchemyType.Forge:
                    key = $"Forge_" + formulaId;
                    break;
                default:
                    Logger.LogError($"檢查配方條件(旗標)時超過列舉範圍：{type}");
                    return false;
            }

            return Game.Blackboard.GetEntry<int>(key) == 1;
        }

        /// <summary>
        /// Walks every learned skill group of the player and stops at the first whose ClickedNodes
        /// holds the id; result is reassigned each pass, so it stays true only because the loop
        /// breaks on the first match.
        /// </summary>
        private bool CheckSkill(string skillId)
        {
            // The null-conditional makes learnedSkills null when the player has no skill tree, and
            // the HasData check that follows decides the empty case.
            var learnedSkills = Game.PlayData.Player.SkillTree?.LearnedSkill;

            if (!learnedSkills.HasData())
            {
                return false;
            }

            bool result = false;

            foreach (var group in learnedSkills)
            {
                result = group.Value.ClickedNodes.Exists(id => id == skillId);

                if (result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// A recipe id missing from game data is logged and treated as not known, so with isLearned
        /// false the node passes.
        /// </summary>
        private bool CheckForge(string formulaId)
        {
            ForgeItem item = Game.Data.Get<ForgeItem>(formulaId);

            if (item == null)
            {
                Logger.LogError("找不到鍛造配方" + formulaId);
                return false;
            }

            if (item.AlreadyLearned)
            {
                return true;
            }
            else
            {
                return CheckBlackboard(formulaId, AlchemyType.Forge);
            }
        }

        public override string ToString()
        {
            return $"檢查Player的{type}{(isLearned ? "有" : "沒")}學配方{formulaId}";
        }
    }
    /// <summary>
    /// Compares the level of the player or an NPC with value; any missing id, entity or
    /// CharacterData fails the check.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 等級")]
    public class CheckNpcLevelAction : ConditionNode
    {
        [InputField("NPC ID")]
        public string npcId;

        [InputField("比較", true)]
        public Operator op;

        [InputField("數值", true)]
        public int value;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            if (npcId.IsNullOrEmpty())
            {
                return false;
            }

            Entity entity = null;

            // The player tag is matched case-insensitively and resolved to the player entity;
            // other ids go to a direct entity lookup.
            if (npcId.Equals(GameConfig.PlayerTag, StringComparison.CurrentCultureIgnoreCase))
            {
                entity = Game.EntityManager.GetPlayerEntity();
            }
            else
            {
                entity = Game.EntityManager.GetEntity(npcId);
            }

            if (entity == null)
            {
                return false;
            }

            CharacterData characterData = entity.GetComponent<CharacterData>();

            if (characterData == null)
            {
                return false;
            }

            int level = characterData.Level;

            // Example: level 12, op LessThen, value 15 gives true. Unhandled operators give false.
            switch (op)
            {
                case Operator.GreaterThen:
                    return level > value;
                case Operator.Equal:
                    return level == value;
                case Operator.LessThen:
                    return level < value;
                case Operator.NotEqual:
                    return level != value;
                default:
                    return false;
            }
        }
    }
    /// <summary>
    /// Counts how many of one item an NPC holds and hands the total to CheckCountCondition for
    /// comparison.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 物品數量")]
    public class CheckNpcInventoryCountAction : CheckCountCondition
    {
        [InputField("NPCID")]
        public string npcId;

        [InputField("物品ID")]
        public string inventoryId;

        protected override int GetCount()
        {
            // A null item id, an unresolved NPC or a missing inventory all count as zero items, so
            // comparisons against zero can still pass for an NPC that does not exist.
            if (inventoryId == null)
            {
                return 0;
            }

            var inventory = this.GetEntityByNode(npcId)?.GetComponent<CharacterData>()?.Character?.Inventory;

            if (inventory == null)
            {
                return 0;
            }
            List<InventoryEx> items = inventory.FindAll(x => x.ItemId == inventoryId);
            return inventory.CheckCount(items);
        }

    }
    /// <summary>
    /// Tests the item in one equipment slot of an NPC against equipID, with isEmpty changing which
    /// outcome passes.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 是否穿著指定裝備")]
    public class CheckEquipmentAction : ConditionNode
    {
        [InputField("NPC ID")]
        public string npcId = null;

        [InputField("裝備部位")]
        public EquipType equipType;

        [InputField("裝備ID")]
        public string equipID;

        [InputField("沒穿")]
        public bool isEmpty = false;

        public override bool GetValue()
        {
            // GetEntityByNode resolves npcId, and a missing entity or CharacterData is logged and
            // fails the check.
            CharacterData characterData = this.GetEntityByNode(npcId)?.GetComponent<CharacterData>();

            if (characterData == null)
            {
                Logger.LogError($"查不到 NPC ID {npcId} 的 Character 資料");
                return false;
            }

            InventoryEx equipment = characterData.Equip[equipType];

            // 如果裝備欄是空的
            if (equipment == null || equipment.Item == null)
            {
                // Traced for an empty slot: no equipID with isEmpty false gives true, and every
                // other combination returns isEmpty itself, so isEmpty true passes and a named
                // item with isEmpty false fails.
                if (equipID.IsNullOrEmpty() && !isEmpty)
                {
                    return !isEmpty;
                }
                else
                {
                    return isEmpty;
                }
            }
            else
            {
                // Traced for an occupied slot: a named item with isEmpty true passes when the worn
                // item is a different one; otherwise the node passes only when the worn item id
                // equals equipID, ignoring case.
                if (!equipID.IsNullOrEmpty() && isEmpty)
                {
                    return !equipment.ItemId.Equals(equipID, StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    return equipment.ItemId.Equals(equipID, StringComparison.CurrentCultureIgnoreCase);
                }
            }
        }


    }
    /// <summary>
    /// Reads one property of a character and passes its value to GetResult from CheckPropertyAction
    /// for the comparison.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 數值")]
    public class NpcPropertyCondition : CheckPropertyAction
    {
        [InputField("NPC ID")]
        public string npcId;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            CharacterData characterData = GetCharacterData(npcId);

            if (characterData == null)
            {
                return false;
            }

            // A character without this property fails instead of throwing on the indexer.
            if (!characterData.Data.ContainsKey(prop))
            {
                return false;
            }

            int value = characterData.Data[prop].Value;

            return GetResult(value);
        }

        public override string ToString()
        {
            return $"檢查{npcId}的{prop}是否{op}{value}";
        }
    }
    /// <summary>
    /// Uses the inherited GetValue unchanged, so the check runs through the base class's lookup and
    /// IsSkillLearned.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 技能")]
    public class CheckSkillLearnedAction : CheckSkillAction
    {
        public override string ToString()
        {
            return "檢查" + npcId + (learned ? "有" : "沒") + "學技能" + skillId + "?";
        }
    }
    /// <summary>
    /// Same lookup as the base but tests skill expertise instead of mere learning.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 技能精通")]
    public class CheckSkillExpertAction : CheckSkillAction
    {
        public override bool GetValue()
        {
            var data = GetCharacterData(npcId);

            if (data == null)
            {
                return false;
            }

            return IsSkillExpert(data);
        }

        public override string ToString()
        {
            return "檢查" + npcId + (learned ? "有" : "沒") + "精通秘笈" + skillId + "?";
        }
    }
    /// <summary>
    /// Checks one talent node of the character found by npcId; isLearned defaults to false, so a
    /// new node tests that the talent is not learned.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 感悟")]
    public class CheckTalentLearnedAction : CheckTalentAction
    {
        [InputField("感悟點ID")]
        public string talentNodeId = null;

        [InputField("有學")]
        public bool isLearned = false;

        public override bool GetValue()
        {
            var characterData = GetCharacterData(npcId);

            if (characterData == null)
            {
                return false;
            }

            return IsTalentLearned(characterData, talentNodeId, isLearned);
        }

        public override string ToString()
        {
            return "檢查" + npcId + (isLearned ? "有" : "沒") + "學感悟點" + talentNodeId + "?";
        }
    }
    /// <summary>
    /// Checks whether a whole talent tree type is fully learned; isExpert defaults to false, so a
    /// new node tests that it is not.
    /// </summary>
    [Description("條件/NPC/檢查 NPC 感悟精通")]
    public class CheckTalentExpertAction : CheckTalentAction
    {
        [InputField("感悟類型")]
        public TalentType type;

        [InputField("是精通")]
        public bool isExpert = false;

        public override bool GetValue()
        {
            var characterData = GetCharacterData(npcId);

            if (characterData == null)
            {
                return false;
            }

            return IsExpert(characterData, type, isExpert);
        }

        public override string ToString()
        {
            return $"檢查{npcId}的{type}感悟{(isExpert ? "有" : "沒")}精通?";
        }
    }
    /// <summary>
    /// Supplies the current teammate count to CheckCountCondition.
    /// </summary>
    [Description("條件/隊友/隊伍數量")]
    public class TeamateCountCondition : CheckCountCondition
    {
        protected override int GetCount()
        {
            return Game.Teammates.GetCount();
        }
    }
    /// <summary>
    /// Passes when the team has no free slot; it always fails outside play mode.
    /// </summary>
    [Description("條件/隊友/隊伍是否已滿")]
    public class CheakTeammateFullCondition : ConditionNode
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            return Game.Teammates.IsFull();
        }
    }
    /// <summary>
    /// Free slots are the maximum minus the current count, for example 4 and 3 give 1.
    /// </summary>
    [Description("條件/隊友/檢查隊友欄空位")]
    public class CheckTeammateSlotCountCondition : CheckCountCondition
    {
        protected override int GetCount()
        {
            var maxCount = Game.Teammates.TeammateMaxCount;
            var CurrentCount = Game.Teammates.GetCount();

            return maxCount - CurrentCount;
        }
    }
    /// <summary>
    /// The id is accepted as either a character id or an entity id, so a teammate matching by
    /// either passes; isExist false inverts the answer.
    /// </summary>
    [Description("條件/隊友/檢查隊友是否存在 (Character ID)")]
    public class TeammateCondition : ConditionNode
    {
        [InputField("角色編號(Character ID)")]
        public string characterId = string.Empty;

        [InputField("存在")]
        public bool isExist;

        public override bool GetValue()
        {
            var result = Game.Teammates.ContainsCharacterId(characterId) || Game.Teammates.ContainsEntityID(characterId);

            if (!isExist)
            {
                return !result;
            }

            return result;
        }
    }
    /// <summary>
    /// Matches teammates by entity id only; isExist false inverts the answer.
    /// </summary>
    [Description("條件/隊友/檢查隊友是否存在 (NPC ID)")]
    public class TeammateConditionByNPCId : ConditionNode
    {
        [InputField("角色編號(NPC ID)")]
        public string npcId = string.Empty;

        [InputField("存在")]
        public bool isExist;

        public override bool GetValue()
        {
            var result = Game.Teammates.ContainsEntityID(npcId);

            if (!isExist)
            {
                return !result;
            }

            return result;
        }
    }
    /// <summary>
    /// Passes when at least one teammate's property satisfies the comparison; teammates without the
    /// property are skipped and an empty team fails.
    /// </summary>
    [Description("條件/隊友/檢查隊友數值")]
    public class CheckTeammatePropertyCondition : CheckPropertyAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var characterDatas = GetCharacterData(Game.Teammates);

            if (!characterDatas.HasData())
            {
                return false;
            }

            bool result = false;

            // The loop stops at the first teammate whose value passes, so result ends as that
            // match or as the last tested teammate's failure.
            foreach (CharacterData characterData in characterDatas)
            {
                if (characterData.Data.ContainsKey(prop))
                {
                    int value = characterData.Data[prop].Value;
                    result = GetResult(value);

                    if (result)
                    {
                        break;
                    }
                }
            }

            return result;
        }
        public override string ToString()
        {
            return $"檢查隊友中是否有人的{prop}  {op}  {value}";
        }
    }
    /// <summary>
    /// Runs IsSkillLearned over every teammate and passes as soon as one teammate gives true.
    /// </summary>
    [Description("條件/隊友/檢查隊友技能")]
    public class CheckTeammateSkillCondition : CheckSkillAction
    {
        public override bool GetValue()
        {
            var characterDatas = Game.Teammates.GetAllData<CharacterData>();

            bool isLearned = false;

            foreach (CharacterData characterData in characterDatas)
            {
                // A null entry ends the whole check with false, even if a later teammate would
                // have matched.
                if (characterData == null)
                {
                    return false;
                }

                // With learned false, IsSkillLearned is true for a teammate who lacks the skill,
                // so the node then passes if any single teammate lacks it; an empty team fails
                // either way.
                isLearned = IsSkillLearned(characterData.Character);

                if (isLearned)
                {
                    break;
                }
            }

            return isLearned;
        }

        public override string ToString()
        {
            return $"檢查隊友是否有人" + (learned ? "有" : "沒") + "學技能" + skillId + "?";
        }
    }

    #endregion
}

namespace Fenratro.Flow
{
    #region Action
    /// <summary>
    /// Shared fields for flag-writing actions: the amount, how to apply it, and the flag's name.
    /// </summary>
    public abstract class SetFlagAction : GameAction
    {
        [InputField("值")]
        public int value;

        [InputField("修改方式")]
        public Method method;

        [InputField("旗標名稱")]
        public string flagName = string.Empty;

        /// <summary>
        /// Add and Sub adjust the current value, Assign overwrites it, and Clear removes the flag
        /// so later readers see it as absent.
        /// </summary>
        public enum Method
        {
            [DisplayName("增加")]
            Add = 0,
            [DisplayName("減少")]
            Sub = 1,
            [DisplayName("設定為")]
            Assign = 2,
            [DisplayName("清除")]
            Clear = 3,
        }
    }
    /// <summary>
    /// Applies method and value to an integer flag on the global Blackboard and reports whether the
    /// write completed.
    /// </summary>
    [Description("旗標/設定/設定旗標")]
    public class SetBlackboardAction : SetFlagAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            BlackBoard blackboard = Game.Blackboard;

            if (blackboard == null)
            {
                return false;
            }

            try
            {
                // Clear removes the entry and returns before any read, so it works whether or not
                // the flag exists.
                if (method == Method.Clear)
                {
                    blackboard.RemoveEntry(flagName);
                    return true;
                }

                // The current value is read before changing it; for example a flag at 3 with Add
                // and value 2 is stored back as 5.
                int flag = blackboard.GetEntry<int>(flagName);

                switch (method)
                {
                    case Method.Add:
                        flag += value;
                        break;
                    case Method.Sub:
                        flag -= value;
                        break;
                    case Method.Assign:
                        flag = value;
                        break;
                }

                // Method values without a case leave the read value unchanged but still write it
                // back.
                blackboard.SetEntry<int>(flagName, flag);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override string ToString()
        {
            return $"設定旗標 {flagName ?? "NULL"} {method} {value}";
        }
    }
    /// <summary>
    /// Supplies a global flag value to AbsCheckFlagAction for comparison with value.
    /// </summary>
    [Description("旗標/條件/檢查旗標")]
    public class CheckFlagAction : AbsCheckFlagAction
    {
        protected override int GetFlag()
        {
            if (!Application.isPlaying)
            {
                // Outside play mode the flag reads as int.MinValue so it stays apart from real
                // values.
                return int.MinValue;
            }
            // The != true test covers a missing Blackboard, a missing entry list and a missing key
            // together; in each case the flag reads as 0, the same as a stored zero.
            if (Game.Blackboard?.EntryList()?.ContainsKey(flagName) != true)
            {
                return 0;
            }
            return Game.Blackboard.GetEntry<int>(flagName);
        }

        public override string ToString()
        {
            return $"檢查旗標 {flagName ?? "NULL"} {op} {value}";
        }
    }
    /// <summary>
    /// 以提取到的旗標名稱
    /// </summary>
    [Description("旗標/條件/旗標機率")]
    public class FlagProbabilityAction : ConditionNode
    {
        /// <summary>
        /// 旗標名稱
        /// </summary>
        [InputField("條件通過的機率 (以此旗標值)")]
        public string flagName;
        /// <summary>
        /// Passes with a chance taken from the flag itself, read as a percentage.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // A missing Blackboard, entry list or key fails the roll outright rather than reading
            // as zero.
            if (Game.Blackboard?.EntryList()?.ContainsKey(flagName) != true)
            {
                return false;
            }
            var flag = Game.Blackboard.GetEntry<int>(flagName);
            // Random.Range with int bounds returns 0 to 99, so a flag of 30 passes on 30 of the
            // 100 possible rolls, 0 or less never passes and 100 or more always passes.
            return UnityEngine.Random.Range(0, 100) < flag;
        }
        public override string ToString()
        {
            return $"通過機率，旗標為 " + flagName;
        }
    }
    /// <summary>
    /// Compares two global flags with each other using the operator and Compare from the base
    /// class.
    /// </summary>
    [Description("旗標/條件/旗標比較")]
    public class CompareFlagCondition : CheckFlagActionBase
    {
        [InputField("旗標名稱 B")]
        public string anotherFlagName = string.Empty;

        public override bool GetValue()
        {
            int flagA = GetFlag(flagName);
            int flagB = GetFlag(anotherFlagName);

            return Compare(flagA, flagB);
        }

        public override string ToString()
        {
            return $"旗標 {flagName} {op} 旗標 B {anotherFlagName}";
        }

        /// <summary>
        /// Same rules as the single-flag reader: int.MinValue outside play mode, 0 for a missing
        /// flag, otherwise the stored integer.
        /// </summary>
        private int GetFlag(string flagName)
        {
            if (!Application.isPlaying)
            {
                return int.MinValue;
            }

            if (Game.Blackboard?.EntryList()?.ContainsKey(flagName) != true)
            {
                return 0;
            }

            return Game.Blackboard.GetEntry<int>(flagName);
        }
    }
    /// <summary>
    /// Applies the flag change to the NPC's own flag table instead of the global Blackboard.
    /// </summary>
    [Description("旗標/設定/設定 NPC 旗標")]
    public class SetNpcFlagAction : SetFlagAction
    {
        [InputField("NPC ID")]
        public string npcId;

        public override bool GetValue()
        {
            NpcItem npc =
                GetEntity(npcId)?
                .GetComponent<NpcObjectComponent>()?
                .Npc;

            // An unresolved entity, component or NPC skips every change, yet the action still
            // reports true below.
            if (npc != null)
            {
                if (method == Method.Clear)
                {
                    npc.Flag.Remove(flagName);
                }
                else
                {
                    // A missing flag is first created at 0, so Sub 5 on a new flag leaves -5 and
                    // Add 5 leaves 5.
                    if (!npc.Flag.ContainsKey(flagName))
                    {
                        npc.Flag.Add(flagName, 0);
                    }

                    switch (method)
                    {
                        case Method.Add:
                            npc.Flag[flagName] += value;
                            break;
                        case Method.Sub:
                            npc.Flag[flagName] -= value;
                            break;
                        case Method.Assign:
                            npc.Flag[flagName] = value;
                            break;
                    }
                }
            }

            return true;
        }

        public override string ToString()
        {
            return $"設定 NPC 旗標 {flagName ?? "NULL"} {method} {value}";
        }
    }

    /// <summary>
    /// Supplies one NPC's flag value to AbsCheckFlagAction for comparison.
    /// </summary>
    [Description("旗標/條件/檢查 NPC 旗標")]
    public class CheckNpcFlagAction : AbsCheckFlagAction
    {
        [InputField("NPCID")]
        public string NpcID = string.Empty;

        protected Artemis.Entity GetEntity(string npcId)
        {
            return this.GetEntityByNode(npcId);
        }

        protected override int GetFlag()
        {
            NpcObjectComponent npcBehavior = GetEntity(NpcID)?.GetComponent<NpcObjectComponent>();

            // A missing entity or NPC component reads as int.MinValue, kept apart from the 0 used
            // for a flag the NPC simply does not have.
            if (npcBehavior == null)
            {
                return int.MinValue;
            }

            NpcItem npc = npcBehavior?.Npc;

            if (npc == null)
            {
                return int.MinValue;
            }

            if (!npc.Flag.ContainsKey(flagName))
            {
                return 0;
            }

            return npc.Flag[flagName];
        }

        public override string ToString()
        {
            return $"檢查 NPC 旗標 {flagName ?? "NULL"} {op} {value}";
        }
    }

    /// <summary>
    /// Stores the game time, shifted by hours, as an integer flag so later flag checks can compare
    /// against it.
    /// </summary>
    [Description("旗標/設定/設定時間旗標")]
    public class SetTimeBlackboardAction : GameAction
    {
        [InputField("旗標名稱")]
        public string flagName;

        /// <summary>
        /// 加上幾小時
        /// </summary>
        [InputField("時間(小時)")]
        public int hours;

        public override bool GetValue()
        {
            // AddHours handles rollover, so adding 30 hours moves the day forward by one and the
            // hour by six.
            DateTime now = Game.Time.CurrentTime;
            now = now.AddHours(hours);
            int nowFlag;

            // The custom format gives the year within its century without a leading zero, then
            // two-digit month, day and hour, so within one century a later hour always yields a
            // larger number; if parsing fails nothing is written.
            if (int.TryParse(now.ToString("yMMddHH"), out nowFlag))
            {
                Game.Blackboard.SetEntry(flagName, nowFlag);
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return "設時間旗標 " + (flagName ?? "NULL") + " " + hours.ToString() + "  時";
        }

    }
    #endregion
}
