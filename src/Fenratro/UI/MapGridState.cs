namespace Fenratro.UI
{
	/// <summary>
	/// 地圖格線的顯示狀態
	/// </summary>
	public enum MapGridState
	{
		Show,
		Showing,
		Hide,
		Hiding
	}
}
