namespace Fenratro.Data
{
	/// <summary>
	/// 存檔種類
	/// </summary>
	public enum SaveType
	{
		Auto,
		Fast,
		Manual
	}
}
