using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 主角的動畫參數: 移動, 跳躍, 落下, 游泳, 偷竊
	/// </summary>
	public class PlayerAnimationComponent : NpcAnimationComponent
	{
		public new static class Params
		{
			public static readonly int Grounded = Animator.StringToHash("Grounded");
			public static readonly int AirHeight = Animator.StringToHash("AirHeight");
			public static readonly int Upside = Animator.StringToHash("Upside");
			public static readonly int Turn = Animator.StringToHash("Turn");
			public static readonly int Forward = Animator.StringToHash("Forward");
			public static readonly int Swim = Animator.StringToHash("Swim");
			public static readonly int Jump = Animator.StringToHash("Jump");
			public static readonly int Fall = Animator.StringToHash("Fall");
			public static readonly int JumpStop = Animator.StringToHash("JumpStop");
			public static readonly int RunStop = Animator.StringToHash("RunStop");
			public static readonly int Steal = Animator.StringToHash("Steal");
			public static readonly int RandomIdle = Animator.StringToHash("RandomIdle");
		}

		public new enum State
		{
			ml_run002,
			ml_run002TurnRight001,
			ml_run002TurnLeft001
		}

		public bool Grounded { set => Animator.SetBool(Params.Grounded, value); }

		public float AirHeight { set => Animator.SetFloat(Params.AirHeight, value); }

		public float Upside { set => Animator.SetFloat(Params.Upside, value); }

		public float Turn
		{
			get => Animator.GetFloat(Params.Turn);
			set => Animator.SetFloat(Params.Turn, value);
		}

		public float Forward { set => Animator.SetFloat(Params.Forward, value); }

		public bool Swim { set => Animator.SetBool(Params.Swim, value); }

		public bool Steal { set => Animator.SetBool(Params.Steal, value); }

		public bool Jump { set => SetTrigger(Params.Jump, value); }

		public bool Fall { set => SetTrigger(Params.Fall, value); }

		public bool JumpStop { set => SetTrigger(Params.JumpStop, value); }

		public bool RunStop { set => SetTrigger(Params.RunStop, value); }

		public bool RandomIdle { set => SetTrigger(Params.RandomIdle, value); }

		public PlayerAnimationComponent(Animator animator) : base(animator)
		{
		}

		private void SetTrigger(int id, bool value)
		{
			if (value)
			{
				Animator.SetTrigger(id);
			}
			else
			{
				Animator.ResetTrigger(id);
			}
		}
	}
}
