/*
 * Keeps the list of side-quest cells: it creates one cell per quest from a prefab, finds cells by
 * quest id to delete them or update their counts, and destroys all of them on reset.
 * UITrackedQuest attaches these methods to its controller's events.
 */
using Fenratro.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgTrackedQuestList : MonoBehaviour
	{
		[SerializeField]
		private Transform cellParent;

		[SerializeField]
		private WgTrackedQuestCell cellPrefab;

		private List<WgTrackedQuestCell> wgCells = new List<WgTrackedQuestCell>();

		public void CreateSideQuestCell(QuestItem quest, List<NeedCell> needs)
		{
			var cell = Instantiate(cellPrefab, cellParent);
			cell.SetCell(quest, needs);
			cell.SetCellActive(true);
			wgCells.Add(cell);
		}

		public void DeleteSideQuestCell(string sideQuestId)
		{
			// Deleting an unknown id does nothing; if ids repeat, only the first matching cell is
			// removed.
			var find = wgCells.Find(x => x.QuestId.Equals(sideQuestId));
			if(find == null)
			{
				return;
			}
			Destroy(find.gameObject);
			wgCells.Remove(find);
		}

		public void UpdateItemCount(string questId, string itemID, int count)
		{
			// The count goes to the first cell with this quest id, which passes it on to the need
			// row with the matching item.
			var findQuest = wgCells.Where(x => x.QuestId == questId).FirstOrDefault();
			if(findQuest == null)
			{
				return;
			}

			findQuest.UpdateItemCount(itemID, count);
		}

		public void ResetCells()
		{
			foreach (var cell in wgCells)
			{
				Destroy(cell.gameObject);
			}
			// Cleared after destroying so that the list keeps no references to destroyed cells.
			wgCells.Clear();
		}
	}
}
