using Fenratro.Data;
using Fenratro.Data.Graph;
using UnityEngine;

namespace Fenratro.UI.Skill
{
	public partial class WgSkillTreeTip
	{
		/// <summary>
		/// 顯示武功節點的提示：基本、學習條件（尚未習得時）、消耗、附加狀態、升級數值與描述
		/// </summary>
		public void ShowTip(RectTransform targetPos, SkillNodeItem item, eSkillNodeType eType, int currentExp = 0)
		{
			if (item == null)
			{
				return;
			}
			skillitem = item;
			target = targetPos;
			CloseAllBlock();

			BaseBlock.ShowBlock(true);
			int hurt = (int)item.HurtType;
			BaseBlock.SetCellData(0, item.Icon, item.Name, StringTable("Hurt" + hurt));
			if (hurtTypeIcons != null && hurt < hurtTypeIcons.Count)
			{
				BaseBlock.SetCellData(1, hurtTypeIcons[hurt], StringTable(SkillTip + "Attack"), item.BasicAttack.ToString());
			}

			if (eType != eSkillNodeType.Clicked)
			{
				ConditionBlock.ShowBlock(true);
				bool enough = currentExp >= item.NeedExp;
				ConditionBlock.SetCellData(0, enough ? null : warning, StringTable(SkillTip + "NeedExp"), $"{currentExp}/{item.NeedExp}");
				ConditionBlock.SetTextColor(0, enough ? colorGreen : Color.red);
				int index = 1;
				if (item.LearningCondition != null)
				{
					foreach (var condition in item.LearningCondition)
					{
						if (index > 3)
						{
							break;
						}
						string name = condition.Type == ConditionType.Talent
							? condition.TalentItem?.Name ?? string.Empty
							: StringTable($"CharacterProperty{(int)condition.Property}");
						ConditionBlock.SetCellData(index, condition.IsOK ? null : warning, name, condition.ToString());
						ConditionBlock.SetTextColor(index, condition.IsOK ? colorGreen : Color.red);
						index++;
					}
				}
				DisableConditionCells(index);
			}

			ActiveBlock.ShowBlock(true);
			ActiveBlock.SetApCell(item.ActionPointCost, item.ManaCost.ToString());

			if (item.Buffer != null && item.Buffer.Count > 0)
			{
				BufferBlock.ShowBlock(true);
				for (int i = 0; i < item.Buffer.Count; i++)
				{
					BufferBlock.SetCellData(i, null, item.Buffer[i].Name, item.Buffer[i].Desc);
				}
			}

			if (item.PropertyAddValue != null && item.PropertyAddValue.Count > 0)
			{
				PropertyBlock.ShowBlock(true);
				int i = 0;
				foreach (var pair in item.PropertyAddValue)
				{
					PropertyBlock.SetCellData(i, null, StringTable($"CharacterProperty{(int)pair.Key}"), pair.Value.ToString());
					PropertyBlock.SetTextColor(i, colorPurple);
					i++;
				}
			}

			if (!string.IsNullOrEmpty(item.Description))
			{
				Description.gameObject.SetActive(true);
				Description.Text_1 = item.Description;
			}

			Show();
			StartCoroutine(NoTransformShow());
		}
	}
}
