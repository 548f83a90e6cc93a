namespace Fenratro.Features
{
	/// <summary>
	/// 原始人物模型: 需要掛 FSM 的基本骨架
	/// </summary>
	public enum OriginalModelID
	{
		ka00000,
		ma00000,
		wa00000
	}
}
