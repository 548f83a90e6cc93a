/*
 * Runs a charge attack in which the attacker plays begin, loop and end clips while it moves to the
 * target point, and the hit reactions play when it arrives. Process keeps the attack arguments so
 * that ProcessAnimation can read the destination. Skills without a ChargeSelector, and empty
 * animation names, go to the base behaviour.
 */
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;
using DG.Tweening;

namespace Fenratro.Battle
{
	public class ChargeProcessStrategy : AttackProcessStrategy
	{
		/// <summary>
		/// Time is distance multiplied by this value, so a 30-unit charge takes 2.
		/// </summary>
		private const float moveUnitPerSecond = 1f / 15f;
		/// <summary>
		/// Holds the arguments of the latest Process call; ProcessAnimation reads e.Point from it.
		/// </summary>
		private AttackEventArgs e;

		public ChargeProcessStrategy(BattleController controller, Data.IDataProvider data, Resource.IResourceProvider resource) : base(controller, data, resource)
		{
		}

		public override async Task Process(AttackEventArgs e)
		{
			this.e = e;
			await base.Process(e);
		}

		protected override async Task<float> ProcessAnimation(string animationName, DamageInfo info, float attackAnimationLength = 0)
		{
			// With no animation name, the given attack length is passed back unchanged.
			if (animationName.IsNullOrEmpty())
			{
				return attackAnimationLength;
			}

			Vector3 vector = e.Point;
			if (!(info.skill.Selector is ChargeSelector))
			{
				Task<float> task = base.ProcessAnimation(animationName, info, attackAnimationLength);
				await task;
				return task.Result;
			}

			// The three clips share a path and are told apart by the suffixes a, b and c.
			string path = GameConfig.NpcAnimationPath + animationName;
			AnimationClip clip = base.resource.Load<AnimationClip>(path + "a.anim"),
				clip2 = base.resource.Load<AnimationClip>(path + "b.anim"),
				clip3 = base.resource.Load<AnimationClip>(path + "c.anim");
			// If any clip is missing, the unit still slides to the point, but it plays no
			// animation, no hit reactions, and returns 0.
			if (clip == null || clip2 == null || clip3 == null)
			{
				Logger.LogError("衝鋒動畫格式錯誤 " + path + " !!");
				float durationTime = info.source.Position.HorizontalDistance(vector) * moveUnitPerSecond;
				info.source.Object.transform.DOMove(vector, durationTime);
				await durationTime;
				return 0f;
			}

			BattleAnimationComponent animation = info.source.Owner.GetComponent<BattleAnimationComponent>();
			// The clips replace the BeginCast, Cast and EndCast states before Cast is set, so the
			// cast plays the charge clips.
			animation[BattleAnimationComponent.State.BeginCast.ToString()] = clip;
			animation[BattleAnimationComponent.State.Cast.ToString()] = clip2;
			animation[BattleAnimationComponent.State.EndCast.ToString()] = clip3;
			animation.Cast = true;
			// The unit moves only after the begin clip has run, and Cast stays on through the
			// move.
			await clip.length;
			float durationTime2 = info.source.Position.HorizontalDistance(vector) * moveUnitPerSecond;
			info.source.Object.transform.DOMove(vector, durationTime2);
			await durationTime2;
			animation.Cast = false;
			ProcessHitAnimation(info);
			// The end clip's length is returned so the caller can allow for the wind-down.
			return clip3.length;
		}

		private void ProcessHitAnimation(DamageInfo info)
		{
			for (int i = 0; i < info.damage.Count; i++)
			{
				BattleAnimationComponent component = info.damage[i].target.Owner.GetComponent<BattleAnimationComponent>();
				// Dodge takes priority. isCritical is set per attack, so every target that does
				// not dodge gets the critical hurt reaction.
				if (info.damage[i].isDodge)
				{
					component.Dodge = true;
				}
				else if (info.isCritical)
				{
					component.CritHurt = true;
				}
				else
				{
					component.Hurt = true;
				}
			}
		}
	}
}
