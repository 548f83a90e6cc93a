namespace Fenratro.Map
{
	/// <summary>
	/// 導航連結所在的區塊邊
	/// </summary>
	public enum Direction
	{
		Down,
		Right,
		Up
	}
}
