namespace Fenratro.UI
{
	/// <summary>
	/// 羅盤圖示的種類
	/// </summary>
	public enum TargetType
	{
		Direction,
		Area,
		Quest,
		Store,
		BlackSmith,
		Tagged
	}
}
