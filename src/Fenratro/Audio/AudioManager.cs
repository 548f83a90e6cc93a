/*
 * Game-facing audio service that loads clips through the resource provider and forwards playback
 * and volume calls to the controller. Area BGM is picked at random from a per-area list in the
 * audio config. It is started with PlayAreaBGM as its completion callback, so each finished track
 * picks the next one for the remembered area. Action BGM clears that area. When repeating during
 * the performance state it re-queues itself, and otherwise it hands back to area BGM.
 */
using Fenratro.Resource;
using UnityEngine;
using UnityEngine.Audio;
using BehaviourMachine;

namespace Fenratro.Audio
{
	public class AudioManager : IAudioManager
	{
		#region 欄位
		/// <summary>
		/// Static, so the controller from the most recent construction is shared by every instance.
		/// </summary>
		private static AudioController _controller;
		private IAudioConfig _audioConfig;
		private IResourceProvider _resource;
		private string currentArea;
		private string currentMusic;

		private string publicArea = GameConfig.PublicArea;

		/// <summary>
		/// While set, the parameterless PlayAreaBGM returns at once, so track-end callbacks start
		/// no music.
		/// </summary>
		private bool PlayingVedio;

		public void SetPlayingVideo(bool isPlaying)
		{
			PlayingVedio = isPlaying;
		}
		#endregion

		#region 建構與解構
		public AudioManager(IResourceProvider resource, AudioController controller)
		{
			_resource = resource;
			_controller = controller;
			_audioConfig = new AudioConfig();
		}
		#endregion

		#region 公開方法

		/// <summary>
		/// 設定音量
		/// </summary>
		/// <param name="audioType">AudioType.</param>
		/// <param name="volume">Volume.</param>
		public void SetVolume(GameAudioType audioType, float volume)
		{
			_controller.SetVolume(audioType, volume);
		}

		/// <summary>
		/// 播放音樂
		/// </summary>
		/// <param name="audioType">音樂類型</param>
		/// <param name="audioClipPath">檔名</param>
		public void Play(GameAudioType audioType, string audioClipPath)
		{
			if (string.IsNullOrEmpty(audioClipPath))
			{
				return;
			}
			AudioClip _AudioClip = _resource.Load<AudioClip>(audioClipPath);
			Play(audioType, _AudioClip);
		}

		/// <summary>
		/// 播放音樂
		/// </summary>
		/// <param name="audioType">音樂類型</param>
		/// <param name="clip">音檔</param>
		public void Play(GameAudioType audioType, AudioClip clip)
		{
			if (clip != null)
			{
				_controller.Play(audioType, clip);
			}
			else
			{
				Logger.LogError("傳入的clip為null.");
			}
		}

		/// <summary>
		/// 播放地圖場景的音效.
		/// </summary>
		/// <param name="areaID">區域編號</param>
		public void PlayAreaBGM(string areaID)
		{
			// The area is stored before any early return, so parameterless calls reuse it later.
			currentArea = areaID;

			if (string.IsNullOrEmpty(areaID))
			{
				_controller.Stop(GameAudioType.Bgm);
				return;
			}
			else if (areaID == publicArea)  // this is World Map
			{
				// In the public area a playing track is kept, and system ambient is enabled only
				// when nothing plays. Every other area disables it.
				if (_controller.IsBGMPlaying())
					return;
				else
					PlaySystemAmbient(true);
			}
			else
				PlaySystemAmbient(false);

			if (!_audioConfig.AreaMappingBGM.ContainsKey(areaID))
			{
				_controller.Stop(GameAudioType.Bgm);
				return;
			}

			var bgmIds = _audioConfig.AreaMappingBGM[areaID];
			if (bgmIds == null || bgmIds.Count == 0)
			{
				_controller.Stop(GameAudioType.Bgm);
				return;
			}

			// A playing track from this area's list keeps going instead of being reshuffled.
			if (bgmIds.Exists(bgmId => { return bgmId == currentMusic; }) && _controller.IsBGMPlaying())
			{
				return;
			}

			//23:00-04:59  晚安時間
			int hour = Game.Time.CurrentTime.Hour;
			// From 23:00 to 04:59 no new track starts, and one already playing continues.
			if ((hour >= 23) || (hour < 5))
			{
				return;
			}

			// The integer overload excludes the upper bound, so 3 ids give index 0, 1 or 2.
			var bgmIndex = UnityEngine.Random.Range(0, bgmIds.Count);
			var path = _audioConfig.BackgroundMusicPath + bgmIds[bgmIndex];//播放地圖場景音樂
			var clip = _resource.Load<AudioClip>(path);
			if (clip)
			{
				// Passing PlayAreaBGM as the callback chains the next random track when this one
				// ends.
				_controller.Play(GameAudioType.Bgm, clip, PlayAreaBGM);
				currentMusic = bgmIds[bgmIndex];
			}
			else
			{
				Logger.LogError("找不到: " + path);
			}
		}

		/// <summary>
		/// 播放地圖場景的音效.
		/// </summary>
		public void PlayAreaBGM()
		{
			if (PlayingVedio)
			{
				return;
			}

			// Falls back to the player's area when none is stored, for example after action BGM
			// cleared it.
			if (currentArea == null)
			{
				currentArea = Game.PlayData.PlayerAreaId;
			}
			PlayAreaBGM(currentArea);
		}

		public void PlayActionBGM(string audioClipPath, bool repeat)
		{
			AudioClip clip = _resource.Load<AudioClip>(audioClipPath);//播放動作場景音樂
			if (clip == null)
			{
				Logger.LogError("找不到背景音樂 " + audioClipPath + " !!");
				return;
			}
			PlayActionBGM(clip, repeat);
		}

		public void PlayActionBGM(AudioClip clip, bool repeat)
		{
			currentArea = null;
			if (repeat)
			{
				// Repeat only works during the performance state, where each completion replays
				// the clip. Outside it, area BGM takes over at once and this clip is never played.
				var isPerformanceState = Game.FSM.enabledState is Fenratro.FSM.Main.Performance;
				if (isPerformanceState)
				{
					_controller.Play(GameAudioType.Bgm, clip, () =>
					{
						PlayActionBGM(clip, repeat);
					});
				}
				else
				{
					PlayAreaBGM();
				}
			}
			else
			{
				// A one-off action track plays once and then hands back to area BGM.
				_controller.Play(GameAudioType.Bgm, clip, PlayAreaBGM);
			}
		}


		/// <summary>
		/// 停止所有音樂
		/// </summary>
		public void StopAllBGM()
		{
			_controller.Stop(GameAudioType.Bgm);
		}

		///<summary>
		///淡出停止所有正在播放的BGM
		/// </summary>
		public void FadeOutAllBGM(System.Action callback)
		{
			_controller.FadeOutStop(GameAudioType.Bgm, callback);
		}

		/// <summary>
		/// 設定AudioSource的輸出混音群組
		/// </summary>
		/// <param name="audioSource">Audio source.</param>
		public void SetOutput(AudioSource audioSource, GameAudioType audioType)
		{
			audioSource.outputAudioMixerGroup = _controller.GetOutputGroup(audioType);
		}

		/// <summary>
		/// 播放環境音
		/// </summary>
		public void PlaySystemAmbient(bool play)
		{
			_controller.PlaySystemAmbient(play);
		}

		/// <summary>
		/// 播放音效
		/// </summary>
		/// <param name="soundEffect">音效ID</param>
		/// <param name="repeat">重複播放？</param>
		public void PlaySoundEffect(SoundEffect soundEffect, bool repeat)
		{
			// The effect id finds a data row holding the clip path. A missing row, path or clip
			// plays nothing and logs nothing.
			var soundEffectData = Game.Data.Get<Data.SoundEffectItem>(soundEffect.GetId());
			string path = soundEffectData?.Path;

			if (string.IsNullOrEmpty(path)) return;

			var clip = _resource.Load<AudioClip>(path);
			if (clip == null) return;

			if (repeat)
			{
				_controller.PlayRepeat(soundEffect, clip);
			}
			else
			{
				Play(GameAudioType.SoundEffect, clip);
			}
		}

		/// <summary>
		/// 停止音效
		/// </summary>
		/// <param name="soundEffect">音效ID</param>
		public void StopSoundEffect(SoundEffect soundEffect)
		{
			_controller.Stop(soundEffect);
		}

		/// <summary>
		/// 設置音效的Maxier 為環境音的Maxier
		/// </summary>
		public void SetESMixer(AudioMixer am)
		{
			_controller.SetESMixer(am);
		}


		#endregion
	}
}
