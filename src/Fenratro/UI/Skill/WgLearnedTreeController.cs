/*
 * Controller for the learned skill-tree list: clicking an entry that is a SkillTreeItem passes it
 * to UpdataTree, and other entries are ignored.
 */
using System;
using Fenratro.Data;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// 學藝技能列表
    /// </summary>
	public class WgLearnedTreeController : WgLearnedSkillController
    {
        public Action<SkillTreeItem> UpdataTree;

        public WgLearnedTreeController(Character model) : base(model)
        {
        }

        public override void ClickCell(int idx)
        {
            if (treeList[idx] is SkillTreeItem item)
            {
                UpdataTree?.Invoke(item);
            }
        }
    }
}
