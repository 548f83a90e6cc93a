namespace Fenratro.Audio
{
	/// <summary>
	/// 音效種類(各有音量與混音通道)
	/// </summary>
	public enum GameAudioType
	{
		Bgm,
		SoundEffect,
		Ambient,
		Voice
	}
}
