namespace Fenratro.Battle
{
	/// <summary>
	/// 異常狀態累積程度
	/// </summary>
	public enum Accumulate
	{
		None,
		Half,
		All,
	}
}
