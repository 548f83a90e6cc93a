namespace Fenratro.Features
{
	/// <summary>
	/// 物件用的 Unity 圖層名稱
	/// </summary>
	public enum Layer
	{
		NPC
	}
}
