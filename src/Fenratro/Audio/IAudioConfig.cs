using System.Collections.Generic;

namespace Fenratro.Audio
{
	/// <summary>
	/// 區域背景音樂與音效編號對應的檔案
	/// </summary>
	public interface IAudioConfig
	{
		Dictionary<string, List<string>> AreaMappingBGM { get; }

		string BackgroundMusicPath { get; }
	}
}
