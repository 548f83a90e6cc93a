namespace Fenratro.UI
{
	/// <summary>
	/// 設定畫面的分頁
	/// </summary>
	public enum SettingGroup
	{
		Screen,
		Audio,
		Operation,
		Game,
		Vision3D
	}
}
