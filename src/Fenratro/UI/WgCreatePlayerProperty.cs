/*
 * Extends the property tip to colour each skill value: green near the configured maximum, red near
 * the minimum and amber otherwise. Both thresholds rise by 10 once any of four ending achievement
 * counters is at least 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Fenratro;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
	public class WgCreatePlayerProperty : WgPropertyTip
	{
		[SerializeField] Text propertyTitle;
		[SerializeField] Sprite defSprite;

		public void SetTitle(string title)
		{
			propertyTitle.text = title;
		}

		public override void UpdtaeView(params object[] data)
		{
			base.UpdtaeView(data);
			if (data.Length >= 1)
			{
				// Example: with a max of 20, a min of 5 and one ending reached, values of 27 or
				// more are green and 18 or less are red.
				int endingAggregate = GetEndingTimes() >= 1 ? 10 : 0;

				// data[0] must be a Dictionary of CharacterProperty to int; any other type makes
				// the as-cast null and the loop throws.
				foreach (var item in data[0] as Dictionary<CharacterProperty, int>)
				{
					if (item.Value >= GameConfig.CreatePlayerSkillPropertyMax - 3 + endingAggregate)
					{
						SetValueColor(Color.green);
					}
					else if (item.Value <= GameConfig.CreatePlayerSkillPropertyMin + 3 + endingAggregate)
					{
						SetValueColor(Color.red);
					}
					else
					{
						SetValueColor(new Color32(255, 204, 102, 255));
					}
					string itemName = StringTable(nameof(CharacterProperty) + ((int)item.Key));
					SetCell(defSprite, itemName, item.Value.ToString());
				}
			}
			DisableCell();
		}

		protected void SetValueColor(Color color)
		{
			// Colours the value of the cell at the index the base class currently tracks.
			cells[index].Color_2 = color;
		}

		int GetEndingTimes()
		{
			AchievementManager am = Game.Achievement;
			int ending1 = am.GetEntry<int>("AA_End01");
			int ending2 = am.GetEntry<int>("AA_End02");
			int ending3 = am.GetEntry<int>("AA_End03");
			int ending4 = am.GetEntry<int>("AA_End04");
			// Sums the four counters; callers only test whether the total reaches 1.
			return ending1 + ending2 + ending3 + ending4;
		}
	}
}
