namespace Fenratro.Audio
{
	/// <summary>
	/// 以編號播放的音效
	/// </summary>
	public interface ISoundEffect
	{
	}
}
