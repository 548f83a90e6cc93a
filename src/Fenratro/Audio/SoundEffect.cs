/*
 * Serializable handle on a sound effect id. It plays or stops the effect through the game's audio
 * manager, which is fetched lazily into a static shared by all instances.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Fenratro.Audio
{
	[Serializable]
	public class SoundEffect : ISoundEffect
	{
		[SerializeField]
		private string id;

		private static IAudioManager audio;

		private IAudioManager Audio
		{
			get
			{
				// The manager is cached only once it is non-null. Until then every call is
				// skipped.
				if (audio == null)
				{
					audio = Game.Audio;
				}
				return audio;
			}
		}

		public SoundEffect(string id)
		{
			this.id = id;
		}

		public void SetId(string id)
		{
			this.id = id;
		}

		public string GetId()
		{
			return id;
		}

		public void PlayRepeat()
		{
			if (Audio == null)
			{
				return;
			}
			Audio.PlaySoundEffect(this, true);
		}

		public void Stop()
		{
			if (Audio == null)
			{
				return;
			}
			Audio.StopSoundEffect(this);
		}

		public void PlayOnce()
		{
			if (Audio == null)
			{
				return;
			}
			Audio.PlaySoundEffect(this, false);
		}
	}
}
