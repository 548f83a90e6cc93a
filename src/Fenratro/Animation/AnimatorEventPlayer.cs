using System.Collections.Generic;
using System.Text;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro.Animation
{
	/// <summary>
	/// 放在有Animator的物件上, 依目前播放的動畫觸發該動畫事件軌(特效檔)的事件
	/// </summary>
	public class AnimatorEventPlayer : MonoBehaviour
	{
		private static IResourceProvider resource;
		private static readonly Dictionary<string, string> jsons = new Dictionary<string, string>();

		private readonly Dictionary<string, IAnimatorEventTrack> tracks = new Dictionary<string, IAnimatorEventTrack>();
		private Animator animator;

		public static void Initial(IResourceProvider resourceProvider)
		{
			resource = resourceProvider;
			jsons.Clear();
		}

		/// <summary>
		/// 讀取動畫名稱的事件軌, 沒有特效檔時回傳null
		/// </summary>
		public static AnimatorEventTrack GetEventTrackByName(string animationName)
		{
			return AnimatorEventTrack.Load(GetJson(animationName));
		}

		private static string GetJson(string animationName)
		{
			if (string.IsNullOrEmpty(animationName) || resource == null)
			{
				return null;
			}
			if (!jsons.TryGetValue(animationName, out var json))
			{
				var bytes = resource.LoadBytes(string.Format(GameConfig.EffectPathFormat, animationName));
				json = bytes == null ? null : Encoding.UTF8.GetString(bytes);
				jsons[animationName] = json;
			}
			return json;
		}

		private void Awake()
		{
			animator = GetComponent<Animator>();
		}

		private void Update()
		{
			if (animator == null)
			{
				return;
			}
			var clips = animator.GetCurrentAnimatorClipInfo(0);
			if (clips.Length == 0 || clips[0].clip == null)
			{
				return;
			}
			var name = clips[0].clip.name;
			if (!tracks.TryGetValue(name, out var track))
			{
				track = (IAnimatorEventTrack)GetEventTrackByName(name) ?? DummyAnimatorEventTrack.Default;
				tracks[name] = track;
			}
			track.Update(gameObject, animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f);
		}
	}
}
