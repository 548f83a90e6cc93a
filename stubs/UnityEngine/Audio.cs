// Stand-in for Unity (UnityEngine, UnityEngine.Audio): audio sources, clips and mixers. Nothing is heard; sources keep their state and a clip that does not loop stops after its length (unscaled time).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	public class AudioSource : Behaviour
	{
		float started;
		bool playing, paused;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float maxDistance { get; set; } = 500f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying => playing && !paused && (loop || Time.unscaledTime - started < (clip != null ? clip.length : 0f));
		public float time { get => playing && clip != null && clip.length > 0 ? (Time.unscaledTime - started) % clip.length : 0f; set => started = Time.unscaledTime - value; }
		public void Play() { playing = true; paused = false; started = Time.unscaledTime; }
		public void PlayDelayed(float delay) { Play(); started += delay; }
		public void Stop() { playing = false; paused = false; }
		public void Pause() { if (isPlaying) { paused = true; started -= Time.unscaledTime; } }
		public void UnPause() { if (paused) { paused = false; started += Time.unscaledTime; } }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	// Keeps its exposed parameters and groups; a parameter never set is not there.
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
		public bool ClearFloat(string name) => values.Remove(name);
		// groups are made on first ask: the mixer asset that lists them is not here
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			var found = groups.Where(g => g.name.Contains(subPath)).ToArray();
			if (found.Length > 0) return found;
			var group = new AudioMixerGroup { name = subPath, audioMixer = this };
			groups.Add(group);
			return new[] { group };
		}
	}
}
