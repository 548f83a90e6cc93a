/*
 * Applies a hearsay's effects to the NPCs it lists: placing or removing them, changing their
 * items, changing a property, recording a learned skill node, or granting a talent point. Each
 * GetValue returns false when not in play mode or when the npcs list has no data. The first three
 * actions build another action for each NPC, run it and ignore its result, pairing NPCs with
 * locations or inventories by index. The skill and talent actions edit CharacterData directly. At
 * the first NPC that fails a check they return false, and NPCs handled before it keep their
 * changes.
 */
using Artemis;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("傳言/人物事件/奇遇事件(新增、移除NPC)")]
    public class HearsayAppearAction : HearsayAction
    {
        [InputField("方式")]
        public CreateRemoveAction.ObjectState state;
        [InputField("面向")]
        public UnityEngine.Vector3 eular;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (!npcs.HasData()) return false;

            for (int i = 0; i < npcs.Count; i++)
            {
                // The i-th NPC is paired with the i-th entry of locations, so locations needs at
                // least as many entries as npcs, or the indexer throws.
                var create = new CreateRemoveNpcAction
                {
                    id = npcs[i].Id,
                    position = locations[i],
                    eular = eular,
                    state = state
                };
                // The result is discarded, so this action returns true even when a create or
                // remove fails for some NPC.
                _ = create.GetValue();

                Logger.Log($"奇遇事件(傳言)：{npcs[i].Id} {state.ToString()}在{locations[i]}, 角度 = {eular}");
            }

            return true;
        }

        public override string ToString()
        {
            return "傳言 - 奇遇事件：" + state.ToString() + " 角度" + eular;
        }
    }
    #region 傳言
    [Description("傳言/人物事件/增加、減少道具")]
    public class HearsayInventoryAction : HearsayAction
    {
        [InputField("方法")]
        public SetFlagAction.Method method;
        [InputField("數量")]
        public int count;
        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (!npcs.HasData()) return false;

            for (int i = 0; i < npcs.Count; i++)
            {
                // NPCs and inventories are paired by index. With 3 NPCs and 2 inventories, the
                // first two NPCs get their items, the third logs an error and the loop stops, yet
                // the method still returns true.
                if (npcs.Count > i && inventories.Count > i)
                {
                    var npcInventory = new NPCInventoryAction
                    {
                        npcId = npcs[i].Id,
                        inventoryId = inventories[i].Id,
                        state = method,
                        count = count,
                    };
                    // The nested action's result is ignored, as in the other hearsay actions.
                    _ = npcInventory.GetValue();

                    Logger.Log($"獲得道具事件(傳言)：{npcs[i].Id}.{npcs[i].Name} {method}{count}個 {inventories[i].Id}.{inventories[i].Name}");
                }
                else
                {
                    Logger.LogError("傳聞給道具，NPC和道具數量不相等");
                    break;
                }
            }

            return true;
        }

        public override string ToString()
        {
            return "傳言 - 物品事件：" + method.ToString() + "物品"+ count + "個";
        }
    }

    [Description("傳言/人物事件/提升能力值")]
    public class HearsayPropertyAction : HearsayAction
    {
        [InputField("屬性值")]
        public CharacterProperty prop;

        [InputField("方法")]
        public SetFlagAction.Method method;

        [InputField("值")]
        public int value;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (!npcs.HasData()) return false;

            // Every NPC gets the same property, method and value; there is no per-NPC pairing
            // here.
            foreach (var npc in npcs)
            {
                var npcProperty = new SetNpcPropertyAction
                {
                    npcId = npc.Id,
                    method = method,
                    prop = prop,
                    value = value
                };

                _ = npcProperty.GetValue();

                Logger.Log($"提升能力事件(傳言)：{npc.Id}.{npc.Name} 的 {prop} {method.ToString()} 了 {value}點");
            }

            return true;
        }

        public override string ToString()
        {
            return "傳言 - 能力事件：" + method.ToString() + " " + prop + " " + value + "點";
        }
    }

    [Description("傳言/人物事件/學會新技能")]
    public class HearsaySkillAction : HearsayAction
    {
        [InputField("技能書ID")]
        public string bookId;

        [InputField("技能點ID")]
        public string skillId;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (!npcs.HasData()) return false;
            foreach (var npc in npcs)
            {
                // The ID check sits inside the loop, but because it fails on the first NPC, empty
                // IDs abort before any NPC is changed.
                if (bookId.IsNullOrEmpty() || skillId.IsNullOrEmpty())
                {
                    Logger.LogError("技能書ID 或 技能點ID 沒填");
                    return false;
                }

                // A missing character, book or node returns false at once, and NPCs earlier in the
                // list keep the skill they were just given.
                CharacterData character = Game.EntityManager.GetComponent<CharacterData>(npc.Id);
                if (character == null)
                {
                    Logger.LogError("找不到npcid = " + npc.Id + "的CharacterData資料");
                    return false;
                }

                SkillTreeItem book = Game.Data.Get<SkillTreeItem>(bookId);
                if (book == null)
                {
                    Logger.LogError("找不到ID = " + bookId + "的秘笈");
                    return false;
                }

                var skills = book.GetNodes().ToList();
                if (!skills.HasData())
                {
                    Logger.LogError("秘笈 = " + book.Id + ". " + book.Name + "沒有設定半個技能點！");
                    return false;
                }

                // skillId must be one of this book's nodes, otherwise nothing is recorded.
                if (!skills.Exists(node => node.Id == skillId))
                {
                    Logger.LogError(skillId + "不是屬於" + book.Id + ". " + book.Name + "秘笈的武功，是否填錯?");
                    return false;
                }

                // LearnedSkill is keyed by book ID. An entry is created on demand, so the first
                // skill from a book starts an empty LearnSkill.
                var skillCount = character.SkillTree.LearnedSkill;
                if (!skillCount.ContainsKey(bookId))
                {
                    skillCount.Add(bookId, new LearnSkill());
                }
                // A skill already in ClickedNodes is a duplicate: it logs, returns false and stops
                // the remaining NPCs.
                if (skillCount[bookId].ClickedNodes.Exists(skill => skill == skillId))
                {
                    Logger.LogError(npc.Id + "." + npc.Name + "已經學過" + skillId + "這個技能了");
                    return false;
                }
                // Learning is recorded only by adding the node ID to ClickedNodes for that book.
                skillCount[bookId].ClickedNodes.Add(skillId);

                Logger.Log("學習技能事件(傳言)：" + npc.Id + "." + npc.Name + " 學會了秘笈 " + bookId + "的技能" + skillId);
            }
            return true;
        }
    }

    [Description("傳言/人物事件/學會新感悟")]
    public class HearsayTalentAction : HearsayAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (!npcs.HasData()) return false;

            foreach (var npc in npcs)
            {
                CharacterData character = Game.EntityManager.GetComponent<CharacterData>(npc.Id);
                if (character == null)
                {
                    Logger.LogError("找不到npcid = " + npc.Id + "的CharacterData資料");
                    return false;
                }

                // Holds the current node count per talent type. The ContainsKey guard keeps Add
                // from throwing if Enum.GetValues yields the same value twice, as it does for
                // aliased enum members.
                Dictionary<TalentType, int> count = new Dictionary<TalentType, int>();

                foreach (TalentType type in Enum.GetValues(typeof(TalentType)))
                {
                    int value = character.TalentData.GetNodeCount(type);
                    if (!count.ContainsKey(type))
                    {
                        count.Add(type, 0);
                    }
                    count[type] = value;
                }

                // Types are tried from most nodes to fewest, so the point goes to the strongest
                // type that is not fully learned. For example, with A=5 (full), B=3 and C=1, B
                // gets the point. If every type is full, nothing is granted and the method still
                // returns true.
                foreach (KeyValuePair<TalentType, int> kv in count.ToList().OrderByDescending(x => x.Value))
                {
                    if (!character.TalentData.IsTreeNodeAllLearned(kv.Key))
                    {
                        // One point is added before AutoLearnNode runs for that type. The break
                        // limits each NPC to a single point per run.
                        character.TalentData.NewPoint += 1;
                        character.TalentData.AutoLearnNode(character.Character, kv.Key);
                        Logger.Log($"學習感悟事件(傳言)：{npc.Id}.{npc.Name}學會了一點{kv.Key}系感悟點");
                        break;
                    }
                }
            }

            return true;
        }

        public override string ToString()
        {
            return "傳言 - 感悟事件： 學會新感悟";
        }
    }
    #endregion
}
