/*
 * An ordered list of event nodes loaded from JSON. Update receives the loop position each frame
 * and fires every node reached since the previous call. Time keeps the last position and
 * currentEventIndex the next unfired node. A fall in position counts as a loop wrap. The dummy
 * track's Update does nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Fenratro.Flow;
using Fenratro.Data.Converter;
using UnityEngine;

namespace Fenratro.Animation
{
	public class AnimatorEventTrack : IAnimatorEventTrack
	{
		/// <summary>
		/// Maps the numeric type tags 1, 101 and 102 to concrete node classes for polymorphic
		/// reading.
		/// </summary>
		public static readonly JsonSerializerSettings SerializeSetting = new JsonSerializerSettings()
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
					new ObjectJsonConverter(
						typeof(AnimatorEventNode),
						new Dictionary<int, Type>()
						{
							{ 1, typeof(DebugEventNode) },
							{ 101, typeof(EffectEventNode) },
							{ 102, typeof(AudioEventNode) },
						})
			}
		};

		public static AnimatorEventTrack LoadFromFile(string filename)
		{
			// An empty name or "0" means no track, and a load or parse failure is also turned into
			// null.
			if (string.IsNullOrEmpty(filename) || filename == "0")
				return null;
			try
			{
				var bytes = Game.Resource.LoadBytes(string.Format(GameConfig.EffectPathFormat, filename));
				return JsonConvert.DeserializeObject<AnimatorEventTrack>(Encoding.UTF8.GetString(bytes), SerializeSetting);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static AnimatorEventTrack Load(string str)
		{
			if (string.IsNullOrEmpty(str))
				return null;
			return JsonConvert.DeserializeObject<AnimatorEventTrack>(str, SerializeSetting);
		}

		public string Description { get; set; }
		public string ClipName { get; set; }
		public float Time { get; set; }
		public List<AnimatorEventNode> EventList { get; set; }

		public AnimatorEventTrack()
		{
			EventList = new List<AnimatorEventNode>();
		}

		public void Update(GameObject go, float currentTime)
		{
			// A lower position than last time means the clip looped. The nodes left before the end
			// fire first, then the scan restarts at zero. Example: last 0.9, now 0.1, nodes at
			// 0.95 and 0.05. Here 0.95 fires, and 0.05 fires in the scan below.
			if (Time > currentTime)
			{
				// 倒帶處理
				// 倒帶時，把中間沒有觸發到得事件觸發一下
				for (int i = currentEventIndex; i < EventList.Count; i++)
				{
					EventList[i].Execute(go);
				}
				// 從頭開始掃描觸發事件點
				Time = 0f;
				currentEventIndex = 0;
			}

			if (currentEventIndex < EventList.Count)
			{
				AnimatorEventNode node = EventList[currentEventIndex];
				// Expects nodes sorted by ascending time. The scan stops at the first node still
				// ahead, so all nodes passed in one frame fire together.
				while (node.time <= currentTime)
				{
					node.Execute(go);
					currentEventIndex++;
					if (currentEventIndex >= EventList.Count)
					{
						break;
					}
					node = EventList[currentEventIndex];
				}
			}
			Time = currentTime;
		}
		int currentEventIndex = 0;
	}

	public class DummyAnimatorEventTrack : IAnimatorEventTrack
	{
		public float Time { get; set; }

		public void Update(GameObject go, float time)
		{

		}

		public static DummyAnimatorEventTrack Default { get; } = new DummyAnimatorEventTrack();
	}
}
