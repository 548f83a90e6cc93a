/*
 * Answers skill checks for event scripts against the character table and the current teammates. It
 * runs forge-learning and quest actions by building flow action objects and calling GetValue on
 * them at once. No state is kept between calls.
 */
using Fenratro.Events;
using Fenratro.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Data
{
    /// <summary>
    /// 一般事件結算器
    /// </summary>
    public class NormalEventController
    {
        public bool HasSkill(string characterId, string skillId)
        {
            // An unknown character id yields false instead of reaching the indexer, which would
            // throw.
            if (!Game.Character.ContainsKey(characterId)) return false;
            return Game.Character[characterId].SkillTree.HasSkill(skillId);
        }

        public bool AnyHasSkill(string skillId)
        {
            List<CharacterData> list = Game.Teammates.GetAllData<CharacterData>().ToList();
            // An empty teammate list gives false without looping.
            if (!list.HasData())
            {
                return false;
            }
            // The loop stops at the first teammate whose skill tree has the skill, so result is
            // true only if some teammate has it.
            var result = false;
            foreach (var item in list)
            {
                result = item.SkillTree.HasSkill(skillId);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 取得鍛造書
        /// </summary>
        public void LearnForge(string forgeId)
        {
            new Flow.LearnForgeFormulaAction() { forgeId = forgeId }
                .GetValue();
        }

        /// <summary>
        /// 調查任務
        /// </summary>
        public void QuestAction(int type, string questId)
        {
            // Casting keeps any int value, even one that names no QuestEventType member.
            var qType = (QuestEventType)type;
            new Flow.GivenQuestAction() { type = qType, questId = questId }
                .GetValue();
        }
    }
}
