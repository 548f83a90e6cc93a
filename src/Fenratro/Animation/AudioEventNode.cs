using Fenratro.Audio;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Animation
{
	/// <summary>
	/// 動畫事件: 在物件上播放音效
	/// </summary>
	public class AudioEventNode : AnimatorEventNode
	{
		public string clipPath;

		public override void Execute(GameObject parent)
		{
			var clip = Game.Resource.Load<AudioClip>(clipPath);
			if (clip == null)
			{
				return;
			}
			var source = parent.AddComponentIfNotExist<AudioSource>();
			Game.Audio.SetOutput(source, GameAudioType.SoundEffect);
			source.PlayOneShot(clip);
		}
	}
}
