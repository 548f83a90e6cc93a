using System.Collections.Generic;

namespace Fenratro.Data
{
	/// <summary>
	/// 跨遊戲保存的成就資料
	/// </summary>
	public class AchievementSaveData
	{
		public Character LastCharacter { get; set; }

		public string CounterSKill { get; set; }

		public Dictionary<string, int> GameStartedFlag { get; set; } = new Dictionary<string, int>();

		public Dictionary<string, int> AchievementFlags { get; set; } = new Dictionary<string, int>();
	}
}
