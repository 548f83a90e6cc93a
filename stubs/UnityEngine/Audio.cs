// Stand-in for Unity (UnityEngine, UnityEngine.Audio): audio sources, clips and mixers. Nothing is heard; sources keep their state and a clip that does not loop stops after its length (unscaled time).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		float started;
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float maxDistance { get; set; } = 500f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying => playing && (loop || Time.unscaledTime - started < (clip != null ? clip.length : 0f));
		public void Play() { playing = true; started = Time.unscaledTime; }
		public void PlayDelayed(float delay) { Play(); started += delay; }
		public void Stop() { playing = false; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public class AudioListener : Behaviour { }
}
namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	// Keeps its exposed parameters and groups; a parameter never set is not there.
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
		// groups are made on first ask: the mixer asset that lists them is not here
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			var found = groups.Where(g => g.name.Contains(subPath)).ToArray();
			if (found.Length > 0) return found;
			var group = new AudioMixerGroup { name = subPath };
			groups.Add(group);
			return new[] { group };
		}
	}
}
