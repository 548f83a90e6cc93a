namespace Fenratro.UI
{
	/// <summary>
	/// 日晷格子的狀態
	/// </summary>
	public enum SundialState
	{
		Normal,
		Now,
		Confirm
	}
}
