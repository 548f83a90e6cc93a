/*
 * Learned-skill list with a title label and an event carrying the clicked SkillTreeItem. Items
 * that are not trees are passed as null. ChangeModel hands the character to the controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Fenratro.Data;

namespace Fenratro.UI.Skill
{
	public class WgLearnedTree : WgLearnedSkill 
	{
		[SerializeField]
		private Text title;

		public event Action<SkillTreeItem> OnTreeNodeClicked;

		public void SetTitle(string name)
		{
			if (title)
			{
				title.text = name;
			}
		}

		protected override void NodeClicked(Item item)
		{
			SkillTreeItem tree = item as SkillTreeItem;
			OnTreeNodeClicked?.Invoke(tree);
		}

		public void ChangeModel(Character character)
		{
			controller.ChangeModel(character);
		}
	}
}
