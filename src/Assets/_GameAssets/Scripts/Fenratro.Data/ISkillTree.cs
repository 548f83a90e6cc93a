using System.Collections.Generic;

namespace Fenratro.Data
{
    public interface ISkillTree : IBaseData
    {
        SkillNodeItem FirstSkill { get; }

        List<SkillNodeItem> this[SkillNodeType type] { get; }

        IEnumerable<SkillNodeItem> GetNodes();
    }
}
