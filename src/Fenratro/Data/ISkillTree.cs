/*
 * Skill tree with a first node, nodes by SkillNodeType, all nodes, and Neigong passives written
 * into a dictionary passed by ref.
 */
using System.Collections.Generic;
using Fenratro.Utility;

namespace Fenratro.Data
{
    public interface ISkillTree : IBaseData
    {
        SkillNodeItem FirstSkill { get; }

        List<SkillNodeItem> this[SkillNodeType type] { get; }

        IEnumerable<SkillNodeItem> GetNodes();

        void GetNeigongPassiveProperties(LearnedSkillTree tree, ref EnumDictionary<CharacterProperty, int> dict);
    }
}
