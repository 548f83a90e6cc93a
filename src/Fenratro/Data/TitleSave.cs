using System;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 存檔的標頭: 讀檔列表只讀這一段
	/// </summary>
	public class TitleSave : ISimpleSaveData
	{
		public string ScreenShot { get; set; }

		public Vector2 ScreenShotSize { get; set; }

		public TimeSpan TotalTime { get; set; }

		public int DaysFromBeginning { get; set; }

		public string TrackedQuestID { get; set; }

		public string ModName { get; set; }

		public string ModId { get; set; }

		public QuestData Quest { get; set; }

		public HearsayData Hearsay { get; set; }

		public GameDifficulty Difficulty { get; set; }
	}
}
