namespace Fenratro.UI
{
	/// <summary>
	/// 料理畫面的輸入區塊
	/// </summary>
	public enum FocaseStats
	{
		List,
		Materials
	}
}
