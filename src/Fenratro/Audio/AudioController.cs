/*
 * Scene component that owns the mixer and the BGM, effect and voice sources. It maps 0–100 volume
 * settings onto mixer dB parameters and plays clips on request. A BGM change fades the current
 * track out in a coroutine before the next one starts. BGMCoroutine is shared by fades and
 * end-of-track callbacks, so starting one cancels the other. Looping effects get cloned sources
 * tracked per SoundEffect. An environment mixer, set later, receives ambient volume only while
 * system ambient playback is on.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Fenratro.Audio
{
	public class AudioController : MonoBehaviour
	{
		#region 欄位
		[SerializeField]
		private AudioMixer Mixer;
		[SerializeField]
		private AudioSource BGM;
		[SerializeField]
		private AudioSource SoundEffectAudioSource;
		[SerializeField]
		private AudioSource Voice;
		[SerializeField]
		private float fadeTime = 1f; //BGM fade-out秒數
		/// <summary>
		/// Mixer range in dB: a setting of 0 maps to -40 and 100 maps to 10.
		/// </summary>
		private float minMixerVolume = -40f;
		private float maxMixerVolume = 10f;
		private Dictionary<SoundEffect, AudioSource> soundEffects = new Dictionary<SoundEffect, AudioSource>();
		private AudioMixer ESMixer; //環境音的Mixer
		private bool bPlayEnvironmentAudio;

		/// <summary>
		/// Holds the source volume from the start of a fade, so it can be restored once the source
		/// stops.
		/// </summary>
		private float bgmVoluem = 1f;
		private Coroutine BGMCoroutine;
		#endregion

		#region 公開方法

		private void Start()
		{
			// Sends every scene AudioSource that has no output group to the first SystemAmbient
			// group, then applies the saved volume settings.
			var audioSources = FindObjectsOfType<AudioSource>();
			foreach (var t in audioSources)
			{
				if (t.outputAudioMixerGroup == null)
				{
					t.outputAudioMixerGroup = Mixer.FindMatchingGroups("SystemAmbient")[0];
				}
			}
			SetVolume(GameAudioType.Bgm, Game.Setting.BGMVolume);
			SetVolume(GameAudioType.SoundEffect, Game.Setting.SoundEffectVolume);
			SetVolume(GameAudioType.Ambient, Game.Setting.AmbientVolume);
			SetVolume(GameAudioType.Voice, Game.Setting.VoiceVolume);
		}

		public void PlaySystemAmbient(bool play)
		{
			bPlayEnvironmentAudio = play;

			if (ESMixer == null)
			{
				return;
			}


			if (play)
			{
				float volume = Mathf.Clamp(Game.Setting.AmbientVolume, 0, 100);
				float mixerVolume = volume * (maxMixerVolume - minMixerVolume) * 0.01f + minMixerVolume;

				ESMixer.SetFloat("AmbientVolume", mixerVolume);
			}
			else
				ESMixer.SetFloat("AmbientVolume", float.MinValue);
		}

		/// <summary>
		/// 設定音量
		/// </summary>
		/// <param name="audioType">AudioType.</param>
		/// <param name="volume">Volume.</param>
		public float SetVolume(GameAudioType audioType, float volume)
		{
			volume = Mathf.Clamp(volume, 0, 100);

			// Linear map from 0–100 to -40..10 dB: 50 gives 50*50*0.01-40 = -15.
			var mixerVolume = volume * (maxMixerVolume - minMixerVolume) * 0.01f + minMixerVolume;

			switch (audioType)
			{
				case GameAudioType.Bgm:
					// Only a setting of 0 reaches the minimum. The source is then muted and the
					// parameter set to float.MinValue instead of -40.
					if (mixerVolume > minMixerVolume)
					{
						Mixer.SetFloat("BGMVolume", mixerVolume);
						BGM.mute = false;
					}
					else
					{
						BGM.mute = true;
						Mixer.SetFloat("BGMVolume", float.MinValue);
					}
					break;
				case GameAudioType.SoundEffect:
					if (mixerVolume > minMixerVolume)
					{
						Mixer.SetFloat("SEVolume", mixerVolume);
						SoundEffectAudioSource.mute = false;
					}
					else
					{
						SoundEffectAudioSource.mute = true;
						Mixer.SetFloat("SEVolume", float.MinValue);
					}
					break;
				case GameAudioType.Ambient:
					if (mixerVolume > minMixerVolume)
					{
						// The environment mixer follows the volume only while system ambient
						// playback is on, so a disabled ambient stays silent.
						if (ESMixer != null && bPlayEnvironmentAudio)
						{
							Logger.LogFormat("阿明 環境音 AmbientVolume = {0}", mixerVolume);
							ESMixer.SetFloat("AmbientVolume", mixerVolume);
						}

						Mixer.SetFloat("AmbientVolume", mixerVolume);
						Mixer.SetFloat("SystemAmbientVolume", mixerVolume);
					}
					else
					{
						if (ESMixer != null && bPlayEnvironmentAudio)
						{
							Logger.LogFormat("阿明 環境音 AmbientVolume = {0}", float.MinValue);
							ESMixer.SetFloat("AmbientVolume", float.MinValue);
						}
						Mixer.SetFloat("AmbientVolume", float.MinValue);
						Mixer.SetFloat("SystemAmbientVolume", float.MinValue);
					}
					break;
				case GameAudioType.Voice:
					if (mixerVolume > minMixerVolume)
					{
						Mixer.SetFloat("VoiceVolume", mixerVolume);
						Voice.mute = false;
					}
					else
					{
						Voice.mute = true;
						Mixer.SetFloat("VoiceVolume", float.MinValue);
					}
					break;
			}

			// Returns the clamped setting, not the dB value.
			return volume;
		}

		/// <summary>
		/// 播放音樂
		/// </summary>
		public void Play(GameAudioType audioType, AudioClip clip, Action callback = null)
		{
			switch (audioType)
			{
				case GameAudioType.Bgm:
					// A playing BGM fades out first, and the new clip starts in the fade's
					// completion callback. Any pending fade or delayed callback is cancelled.
					if (BGM.isPlaying)
					{
						if (BGMCoroutine != null)
							StopCoroutine(BGMCoroutine);
						BGMCoroutine = StartCoroutine(FadeOut(BGM, () =>
						{
							PlayBGM(clip, callback);
						}));
					}
					else
					{
						PlayBGM(clip, callback);
					}

					break;
				case GameAudioType.SoundEffect:
					// PlayOneShot lets effects overlap on the one shared source.
					SoundEffectAudioSource.PlayOneShot(clip);
					break;
				case GameAudioType.Voice:
					if (Voice.isPlaying)
					{
						Voice.Stop();
					}
					if (clip != null)
					{
						Voice.clip = clip;
						Voice.Play();
					}
					break;
			}
		}

		private IEnumerator FadeOut(AudioSource audioSource, Action OnCompleted)
		{
			bgmVoluem = audioSource.volume;
			// Each frame removes a fixed share of the starting volume, so a fade lasts about
			// fadeTime at any level. Volume 1 with fadeTime 1 at 60 fps drops about 0.0167 per
			// frame.
			while (audioSource.volume > 0)
			{
				audioSource.volume -= bgmVoluem * Time.deltaTime / fadeTime;
				yield return null;
			}
			audioSource.Stop();
			// Restores the starting volume after stopping, so the next clip plays at that level.
			audioSource.volume = bgmVoluem;
			if (OnCompleted != null)
				OnCompleted();
		}

		private void PlayBGM(AudioClip clip, Action callback = null)
		{
			// A request for the clip already playing is ignored instead of restarting it.
			if (BGM.clip == clip && BGM.isPlaying)
			{
				return;
			}
			BGM.volume = bgmVoluem = 1;
			BGM.clip = clip;
			BGM.Play();
			// With no callback the clip loops. With one, it plays once and the callback runs one
			// second after the clip's length, in the shared coroutine slot.
			if (callback == null)
				BGM.loop = true;
			else
			{
				if (BGMCoroutine != null)
					StopCoroutine(BGMCoroutine);
				BGMCoroutine = StartCoroutine(DelayAction(callback, BGM.clip.length));
				BGM.loop = false;
			}
		}

		private IEnumerator<WaitForSeconds> DelayAction(Action action, float sec)
		{
			yield return new WaitForSeconds(sec + 1);
			action();
		}

		/// <summary>
		/// 停止音樂
		/// </summary>
		public void Stop(GameAudioType audioType)
		{
			switch (audioType)
			{
				case GameAudioType.Bgm:
					BGM.Stop();
					break;
				case GameAudioType.SoundEffect:
					SoundEffectAudioSource.Stop();
					break;
				case GameAudioType.Voice:
					Voice.Stop();
					break;
			}
		}

		/// <summary>
		/// 淡出停止音樂
		/// </summary>
		/// <param name="audioType">音樂類型</param>
		public void FadeOutStop(GameAudioType audioType, Action callback)
		{
			switch (audioType)
			{
				case GameAudioType.Bgm:
					if (BGMCoroutine != null)
						StopCoroutine(BGMCoroutine);
					BGMCoroutine = StartCoroutine(FadeOut(BGM, () =>
					{
						BGM.Stop();
						if (callback != null)
							callback();
					}));
					break;
				case GameAudioType.SoundEffect:
					SoundEffectAudioSource.Stop();
					break;
				case GameAudioType.Voice:
					Voice.Stop();
					break;
			}
		}

		/// <summary>
		/// 播放循環音效
		/// </summary>
		public void PlayRepeat(SoundEffect soundEffect, AudioClip clip)
		{
			// Each SoundEffect key gets at most one looping clone of the effect source, parented
			// here. Repeated requests while it exists are ignored.
			if (!soundEffects.ContainsKey(soundEffect))
			{
				var audioSource = Instantiate(SoundEffectAudioSource, transform);
				soundEffects.Add(soundEffect, audioSource);
				audioSource.clip = clip;
				audioSource.loop = true;
				audioSource.Play();
			}
		}

		/// <summary>
		/// 停止循環音效
		/// </summary>
		public void Stop(SoundEffect soundEffect)
		{
			if (soundEffects.ContainsKey(soundEffect))
			{
				soundEffects[soundEffect].Stop();
				// Destroying the clone's object and dropping the key lets a later PlayRepeat
				// create a fresh one.
				Destroy(soundEffects[soundEffect].gameObject);
				soundEffects.Remove(soundEffect);
			}
		}

		/// <summary>
		/// 取得目前的輸出
		/// </summary>
		public AudioMixerGroup GetOutputGroup(GameAudioType audioType)
		{
			switch (audioType)
			{
				case GameAudioType.Bgm:
					// Takes the first matching group, so the mixer must contain it, or indexing
					// the empty result throws.
					return Mixer.FindMatchingGroups("BGM")[0];
				case GameAudioType.SoundEffect:
					return Mixer.FindMatchingGroups("SoundEffect")[0];
				case GameAudioType.Ambient:
					return Mixer.FindMatchingGroups("Ambient")[0];
				case GameAudioType.Voice:
					return Mixer.FindMatchingGroups("Voice")[0];
				default:
					return null;
			}
		}

		/// <summary>
		/// BGM正在播放？
		/// </summary>
		public bool IsBGMPlaying()
		{
			return BGM.isPlaying;
		}

		/// <summary>
		/// 設定環境音的Mixer
		/// </summary>
		public void SetESMixer(AudioMixer mix)
		{
			ESMixer = mix;
			// A newly set environment mixer starts silenced until PlaySystemAmbient(true).
			PlaySystemAmbient(false);
		}
		#endregion
	}
}
