namespace Fenratro.Audio
{
	/// <summary>
	/// 環境音效種類
	/// </summary>
	public enum AudioEffectType
	{
	}
}
