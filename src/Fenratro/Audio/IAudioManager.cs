using UnityEngine;
using UnityEngine.Audio;

namespace Fenratro.Audio
{
	/// <summary>
	/// 音樂與音效
	/// </summary>
	public interface IAudioManager
	{
		void SetPlayingVideo(bool isPlaying);

		void SetVolume(GameAudioType audioType, float volume);

		void Play(GameAudioType audioType, string audioClipPath);

		void Play(GameAudioType audioType, AudioClip clip);

		void PlayAreaBGM(string areaID);

		void PlayAreaBGM();

		void PlayActionBGM(string audioClipPath, bool repeat);

		void StopAllBGM();

		void FadeOutAllBGM(System.Action callback);

		void SetOutput(AudioSource audioSource, GameAudioType audioType);

		void PlaySystemAmbient(bool play);

		void PlaySoundEffect(SoundEffect soundEffect, bool repeat);

		void StopSoundEffect(SoundEffect soundEffect);

		void SetESMixer(AudioMixer am);
	}
}
