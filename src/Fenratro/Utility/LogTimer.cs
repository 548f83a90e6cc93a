namespace Fenratro.Utility
{
	/// <summary>計時記錄（目前只被宣告為欄位）</summary>
	public class LogTimer
	{
	}
}
