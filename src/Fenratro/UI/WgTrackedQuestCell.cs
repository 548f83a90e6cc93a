/*
 * One tracked-quest entry: it shows the quest name and builds one need row, from the prefab, for
 * each required item. The rows are kept in a list so that ClearNeed can destroy them and
 * UpdateItemCount can find a row by item id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgTrackedQuestCell : MonoBehaviour
	{
		[SerializeField]
		private Text nameText;

		[SerializeField]
		private Transform needCellParent;

		[SerializeField]
		private WgTrackedQuestNeedCell cellPrefab;

		private string questId;
		public string QuestId => questId;

		private List<WgTrackedQuestNeedCell> needCells = new List<WgTrackedQuestNeedCell>();

		public void SetCell(Fenratro.Data.QuestItem quest, List<NeedCell> needCell)
		{
			questId = quest.Id;
			nameText.text = quest.Name;
			// Calling SetCell again adds rows after the existing ones; run ClearNeed first to
			// replace them.
			if (needCell != null && needCell.Count > 0)
			{
				foreach (var need in needCell)
				{
					var cell = Instantiate(cellPrefab, needCellParent);
					cell.SetNeedCell(need.Item.Id, need.Item.Name, need.HaveCount, need.NeedCount);
					cell.SetNeedCellActive(true);
					needCells.Add(cell);
				}
			}
		}

		public void SetCellActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void ClearNeed()
		{
			foreach (var need in needCells)
			{
				Destroy(need.gameObject);
			}
			needCells.Clear();
		}

		public void UpdateItemCount(string itemId, int count)
		{
			// Only the first row with that item id is updated; unknown ids are ignored.
			var find = needCells.Find(x => x.ItemID == itemId);
			if(find == null)
			{
				return;
			}
			find.UpdateHaveCount(count);
		}
	}
}
