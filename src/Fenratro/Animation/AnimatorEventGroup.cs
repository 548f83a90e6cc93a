/*
 * Holds event tracks keyed by Animator state short-name hash and loads them from JSON resources.
 * On each Update it picks the track for the current state and advances it with the position inside
 * the current loop. Loading returns a built-in sample group when the name is empty, the result is
 * null or any exception is thrown, so a caller gets a group in every case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Fenratro.Flow;
using Fenratro.Data.Converter;

namespace Fenratro.Animation
{
	[System.Obsolete("已經改成用動畫驅動了。")]
	public class AnimatorEventGroup
	{
		/// <summary>
		/// Builds a new sample group on every access, with nodes under the stand01 and walk hashes,
		/// so mutating one copy never affects later reads.
		/// </summary>
		public static AnimatorEventGroup Default
		{
			get
			{
				var tracks = new Dictionary<int, AnimatorEventTrack>();
				tracks.Add(Animator.StringToHash("stand01"),
				new AnimatorEventTrack()
				{
					EventList = new List<AnimatorEventNode>
					{
						new DebugEventNode{ time = .1f, Message = "Test 1"},
						new DebugEventNode{ time = .1001f, Message = "Test 1.1"},
						new DebugEventNode{ time = .5f, Message = "Test 2"},
						new DebugEventNode{ time = .6f, Message = "Test 3"},
					}
				});
				tracks.Add(Animator.StringToHash("walk"),
				new AnimatorEventTrack()
				{
					EventList = new List<AnimatorEventNode>
					{
						new DebugEventNode{ time = .2f, Message = "Foo 1"},
						new AudioEventNode{ time = .5f, clipPath = "_heal_effect.wav"},
						new EffectEventNode{ time = .5f, prefabName = "Particle System", timeout = 10f},
						new DebugEventNode{ time = .4f, Message = "Foo 3"},
					}
				});
				return new AnimatorEventGroup()
				{
					Name = "Test",
					Track = tracks,
				};
			}
		}

		public string Name { get; set; }
		public Dictionary<int, AnimatorEventTrack> Track { get; set; }

		[JsonIgnore]
		public AnimatorEventTrack this[int index]
		{
			get
			{
				// An unknown hash yields null, where the dictionary indexer would throw.
				if (Track.ContainsKey(index))
					return Track[index];
				else
					return null;
			}
			set
			{
				Track[index] = value;
			}
		}

		public AnimatorEventGroup()
		{
			Track = new Dictionary<int, AnimatorEventTrack>();
		}

		public static AnimatorEventGroup LoadFromFile(string filename)
		{
			// An empty name or the literal "0" selects the sample group without touching
			// resources.
			if (string.IsNullOrEmpty(filename) || filename == "0")
				return Default;
			var setting = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.None,
				PreserveReferencesHandling = PreserveReferencesHandling.None,
				Formatting = Formatting.Indented,
				ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
				Binder = new CustomSerializationBinder(),
				Converters = new List<JsonConverter>()
				{
					new ShortVector2Converter(),
					new ShortVector3Converter(),
					new AnimatorEventJsonConverter(),
				}
			};
			try
			{
				var bytes = Game.Resource.LoadBytes("Effect/" + filename + ".json");
				var animatorEvent = JsonConvert.DeserializeObject<AnimatorEventGroup>(Encoding.UTF8.GetString(bytes), setting);
				if (animatorEvent == null)
				{
					Logger.LogError("Can't find 特效檔: " + filename);
					return Default;
				}
				return animatorEvent;
			}catch(Exception e)
			{
				Logger.LogError(e);
				return Default;
			}
		}

		public void Update(Animator animator, AnimatorStateInfo info)
		{
			// The integer part of normalizedTime counts completed loops, so the remainder is the
			// position in the current loop: 2.3 becomes 0.3, which the track compares against node
			// times.
			float currentTime = info.normalizedTime % 1f;
			int hash = info.shortNameHash;
			if (Track.ContainsKey(hash))
			{
				Track[hash].Update(animator.gameObject, currentTime);
			}
		}
	}
}
