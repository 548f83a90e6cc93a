namespace Fenratro.UI
{
	/// <summary>
	/// 地圖圖示的種類
	/// </summary>
	public enum QuestMapIconType
	{
		Player,
		Area,
		Quest,
		Teleporter,
		Herb,
		Minaeral,
		Bug
	}
}
