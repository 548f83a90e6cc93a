namespace Fenratro.UI
{
	/// <summary>
	/// 地圖縮放層級
	/// </summary>
	public enum ZoomLevel
	{
		Country
	}
}
