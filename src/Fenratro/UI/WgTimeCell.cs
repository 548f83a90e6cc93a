using Fenratro.Features;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 日晷上的一個時辰
	/// </summary>
	public class WgTimeCell : WgButton
	{
		[SerializeField]
		private Text hourText;

		[SerializeField]
		private Image stateImage;

		public SundialState State { get; private set; }

		public void SetHour(SundialState state, WgTimeCell cell, int hour)
		{
			cell.State = state;
			if (cell.hourText != null)
			{
				cell.hourText.text = ChineseTime.GetHour(hour);
			}
			if (cell.stateImage != null)
			{
				cell.stateImage.gameObject.SetActive(state != SundialState.Normal);
			}
		}
	}
}
