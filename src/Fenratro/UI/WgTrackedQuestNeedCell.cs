/*
 * One item requirement row in a tracked quest. It shows the item name and the held and needed
 * counts, colouring the held count white when there is enough and red when short. SetNeedCell sets
 * every value, and UpdateHaveCount changes only the held count, checking it against the stored
 * need.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgTrackedQuestNeedCell : MonoBehaviour
	{
		[SerializeField]
		private Text itemNameText;

		[SerializeField]
		private Text haveCountText;

		[SerializeField]
		private Text seperatorText;

		[SerializeField]
		private Text needCountText;

		private string itemId;
		public string ItemID => itemId;

		private int have;
		private int need;

		public void SetNeedCell(string itemID, string itemName, int itemHaveCount, int itemNeedCount)
		{
			itemId = itemID;
			have = itemHaveCount;
			need = itemNeedCount;
			itemNameText.text = itemName;
			haveCountText.text = have.ToString();
			needCountText.text = need.ToString();
			// Equal counts count as enough, so 3 of 3 shows white.
			IsItemEnough(have >= need);
		}

		public void UpdateHaveCount(int haveCount)
		{
			have = haveCount;
			haveCountText.text = have.ToString();
			IsItemEnough(have >= need);
		}

		private void IsItemEnough(bool expression)
		{
			if (expression)
			{
				haveCountText.color = Color.white;
				return;
			}
			haveCountText.color = Color.red;
		}

		public void SetNeedCellActive(bool active)
		{
			gameObject.SetActive(active);
		}
	}
}
