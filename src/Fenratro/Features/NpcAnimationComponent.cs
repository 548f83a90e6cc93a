using System;
using System.Collections.Generic;
using System.Linq;
using Artemis.Interface;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 的動畫: 以 AnimatorOverrideController 換上動作, 播放自訂與對話動作
	/// </summary>
	public class NpcAnimationComponent : IComponent
	{
		public static class Params
		{
			public static readonly int Speed = Animator.StringToHash("Speed");
			public static readonly int LeaveCustom = Animator.StringToHash("LeaveCustom");
			public static readonly int Weapon = Animator.StringToHash("Weapon");
			public static readonly int UseAdvanceWalk = Animator.StringToHash("UseAdvanceWalk");
			public static readonly int Custom = Animator.StringToHash("Custom");
			public static readonly int TurnLeft = Animator.StringToHash("TurnLeft");
			public static readonly int LeaveTurn = Animator.StringToHash("LeaveTurn");
		}

		public enum State
		{
			Idle,
			Custom
		}

		private readonly AnimatorOverrideController controller;
		private List<AnimationClip> talkClips = new List<AnimationClip>();
		private Timer customTimer;

		public Animator Animator { get; }

		/// <summary>
		/// 在隊伍介面中展示
		/// </summary>
		public bool UITeam { get; set; }

		public bool LeaveTrun
		{
			set
			{
				if (value)
				{
					Animator.SetTrigger(Params.LeaveTurn);
				}
			}
		}

		public float TurnLeft
		{
			set => Animator.SetFloat(Params.TurnLeft, value);
		}

		public AnimationClip this[string name]
		{
			get => controller[name];
			set => controller[name] = value;
		}

		public NpcAnimationComponent(Animator animator, params (string, AnimationClip)[] clips)
		{
			Animator = animator;
			controller = new AnimatorOverrideController(animator.runtimeAnimatorController);
			animator.runtimeAnimatorController = controller;
			OverrideAnimaiton(clips);
		}

		public void OverrideAnimaiton(params (string, AnimationClip)[] clips)
		{
			foreach (var (name, clip) in clips)
			{
				controller[name] = clip;
			}
		}

		/// <summary>
		/// 循環播放自訂動作, 直到 StopCustom
		/// </summary>
		public void PlayCustom(AnimationClip clip)
		{
			customTimer?.Stop();
			customTimer = null;
			controller[State.Custom.ToString()] = clip;
			Animator.SetTrigger(Params.Custom);
		}

		/// <summary>
		/// 播放自訂動作 duration 秒後離開並通知
		/// </summary>
		public void PlayCustom(AnimationClip clip, float duration, Action onComplete)
		{
			PlayCustom(clip);
			customTimer = new Timer(duration, () =>
			{
				StopCustom();
				onComplete?.Invoke();
			});
			customTimer.Start();
		}

		public void StopCustom()
		{
			customTimer?.Stop();
			customTimer = null;
			Animator.SetTrigger(Params.LeaveCustom);
		}

		public void SetTalkAnimation(List<string> names)
		{
			talkClips = names
				.Select(name => Game.Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + name + ".anim"))
				.Where(clip => clip != null)
				.ToList();
		}

		/// <summary>
		/// 依序播放對話動作, 最後一個循環
		/// </summary>
		public void PlayTalkAnimation()
		{
			PlayTalk(0);
		}

		public void StopTalkAnimation()
		{
			talkClips.Clear();
			StopCustom();
		}

		private void PlayTalk(int index)
		{
			if (index >= talkClips.Count)
			{
				return;
			}
			var clip = talkClips[index];
			if (index == talkClips.Count - 1)
			{
				PlayCustom(clip);
			}
			else
			{
				PlayCustom(clip, clip.length, () => PlayTalk(index + 1));
			}
		}
	}
}
