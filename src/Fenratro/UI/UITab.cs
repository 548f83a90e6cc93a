namespace Fenratro.UI
{
	/// <summary>
	/// 主選單的分頁
	/// </summary>
	public enum UITab
	{
		Team,
		Skill,
		Talent,
		QuestMap,
		Alchemy,
		Achievement
	}
}
