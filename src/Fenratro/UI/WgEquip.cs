/*
 * Shows one equipment slot: the item name, either the item icon or a placeholder background, and,
 * when a routine or skill node is given, that node's name and experience bar. SetEquip fills the
 * slot from an InventoryEx and an optional node. RemoveEquip returns the slot to its empty look,
 * and SetBookLearningSkillNode updates only the node part. The slot's equipType decides what the
 * empty state shows for books.
 */
using DG.Tweening;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgEquip : WgButton
	{
		[DisplayName("裝備類型")]
		public EquipType equipType;

		[SerializeField]
		[DisplayName("裝備名稱")]
		UnityEngine.UI.Text NameText;

		[SerializeField]
		[DisplayName("裝備圖示")]
		UnityEngine.UI.Image IconImage;

		[SerializeField]
		[DisplayName("裝備背景")]
		UnityEngine.UI.Image IconBG;

		[SerializeField]
		[DisplayName("套路/技能名稱")]
		UnityEngine.UI.Text RoutineText;

		[SerializeField]
		[DisplayName("套路/技能經驗值")]
		WgFilled RoutineExpFilled;

		public bool isItemSelected = false;
		InventoryEx _equip;

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void OnDestroy()
		{
		}

		public void SetEquip(InventoryEx equip, ILearningSkillNode node = null)
		{
			_equip = equip;
			// When the item is null, only _equip is replaced, and the widgets keep their previous
			// contents.
			if (equip.Item != null)
			{
				if(NameText!=null)
				{
					NameText.text = equip.Item.Name;
					// The name is written, but its text object is hidden.
					NameText.gameObject.SetActive(false);
				}

				if (IconImage != null)
				{
					// The icon and the placeholder are shown one at a time: a sprite shows the
					// icon and hides the background, and a missing sprite does the reverse.
					var sprite = equip.Item.Icon;
					if (sprite != null)
					{
						IconImage.sprite = sprite;
						IconImage.enabled = true;
						IconBG.enabled = false;
					}
					else
					{
						IconImage.enabled = false;
						IconBG.enabled = true;
					}
				}

				// With a null node, the routine text and experience bar are left as they were.
				if (node != null)
				{
					if (RoutineText != null)
					{
						RoutineText.text = node.Name;
					}

					if (RoutineExpFilled != null)
					{
						RoutineExpFilled.gameObject.SetActive(true);
						RoutineExpFilled.SetValue(node.CurrentExp, node.MaxExp);
					}
				}
			}
		}

		public void SetBookLearningSkillNode(ILearningSkillNode node)
		{
			if (node != null)
			{
				if (RoutineText != null)
				{
					RoutineText.text = node.Name;
				}

				if (RoutineExpFilled != null)
				{
					RoutineExpFilled.gameObject.SetActive(true);
					RoutineExpFilled.SetValue(node.CurrentExp, node.MaxExp);
				}
			}
		}

		public void RemoveEquip()
		{
			_equip = null;
			if (NameText != null)
			{
				if(equipType== EquipType.Book)
				{
					// Book slots show the localized NoBook string; if the lookup returns null, the
					// text becomes null.
					NameText.text = Game.Data.Get<StringTableItem>("NoBook")?.StringValue;
				}
				else
				{
					NameText.text = "";
				}
				
			}

			if (IconImage != null)
			{
				IconImage.enabled = false;
				IconBG.enabled = true;
			}

			// Only book slots clear the routine text and hide the experience bar.
			if (equipType == EquipType.Book)
			{
				if (RoutineText != null)
				{
					RoutineText.text = "";
				}

				if (RoutineExpFilled != null)
				{
					RoutineExpFilled.gameObject.SetActive(false);
				}
			}
		}

		public Sprite GetIconImage()
		{
			return IconImage.sprite;
		}

		public void ShowBGImage(bool active)
		{
			IconBG.enabled = active;
		}

		public void ShowItemImage(bool active)
		{
			IconImage.enabled = active;
		}
	}
}
