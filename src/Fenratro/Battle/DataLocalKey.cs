namespace Fenratro.Battle
{
	/// <summary>
	/// 字串表鍵的前綴 (前綴 + 數值)
	/// </summary>
	public enum DataLocalKey
	{
		CharacterProperty,
	}
}
