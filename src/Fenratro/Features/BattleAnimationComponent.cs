using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Resource;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 戰鬥角色的動畫: 以 AnimatorOverrideController 換上角色的動作, 用參數觸發
	/// </summary>
	public class BattleAnimationComponent : IComponent
	{
		public enum State
		{
			UseItem,
			Hurt,
			CritHurt,
			Dodge,
			BeginCast,
			Cast,
			EndCast,
			Appear,
			Skill,
		}

		private const string BattleIdle = "BattleIdle";

		private readonly AnimatorOverrideController controller;
		private readonly Character character;
		private readonly IResourceProvider resource;
		private readonly AnimationMappingItem mapping;

		public Animator Animator { get; }

		public AnimationClip this[State state]
		{
			get => controller[state.ToString()];
			set => controller[state.ToString()] = value;
		}

		public AnimationClip this[string name]
		{
			get => controller[name];
			set => controller[name] = value;
		}

		public bool UseItem { set => SetTrigger(nameof(UseItem), value); }

		public bool Hurt { set => SetTrigger(nameof(Hurt), value); }

		public bool CritHurt { set => SetTrigger(nameof(CritHurt), value); }

		public bool Dodge { set => SetTrigger(nameof(Dodge), value); }

		public bool Cast { set => Animator.SetBool(nameof(Cast), value); }

		public bool Walk { set => Animator.SetBool(nameof(Walk), value); }

		public bool Skill { set => SetTrigger(nameof(Skill), value); }

		public BattleAnimationComponent(Animator animator, Character character, IResourceProvider resource, AnimationMappingItem mapping)
		{
			Animator = animator;
			this.character = character;
			this.resource = resource;
			this.mapping = mapping;
			controller = new AnimatorOverrideController(animator.runtimeAnimatorController);
			animator.runtimeAnimatorController = controller;
			if (mapping != null)
			{
				foreach (var (name, clipName) in mapping)
				{
					var clip = Load(clipName);
					if (clip != null)
					{
						controller[name] = clip;
					}
				}
			}
			OnEquipChange();
		}

		/// <summary>
		/// 依手上的武器換上戰鬥待機動作
		/// </summary>
		public void OnEquipChange()
		{
			if (mapping?.BattleIdle == null)
			{
				return;
			}
			if (mapping.BattleIdle.TryGetValue(Weapon.CheckWeapon(character), out var clipName))
			{
				var clip = Load(clipName);
				if (clip != null)
				{
					controller[BattleIdle] = clip;
				}
			}
		}

		private AnimationClip Load(string clipName)
		{
			if (string.IsNullOrEmpty(clipName))
			{
				return null;
			}
			return resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + clipName + ".anim");
		}

		private void SetTrigger(string name, bool value)
		{
			if (value)
			{
				Animator.SetTrigger(name);
			}
			else
			{
				Animator.ResetTrigger(name);
			}
		}
	}
}
