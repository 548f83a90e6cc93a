using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
	/// <summary>
	/// 依分數選擇目標與招式的 AI 基底
	/// </summary>
	public abstract class BattleAI : IBattleAI
	{
		protected IBattleComponent unit;
		protected BattleController controller;

		private readonly RectPointGenerator pointGenerator = new RectPointGenerator() { TexelSize = .2f };
		private readonly NavMeshPath path = new NavMeshPath();

		public Vector3 DecisionPosition { get; protected set; }

		public ISkillNode DecisionSkill { get; protected set; }

		protected BattleAI(IBattleComponent unit, BattleController controller)
		{
			this.unit = unit;
			this.controller = controller;
		}

		public virtual Decision Evaluate()
		{
			var enemys = controller.Unit.Where(t => t.HP > 0 && t.IsEnemy(unit)).ToArray();
			var allys = controller.Unit.Where(t => t.HP > 0 && !t.IsEnemy(unit)).ToArray();
			if (GetStatus(enemys, allys) != AIStatus.Attack)
			{
				return Decision.Rest;
			}
			var target = GetTarget(enemys);
			if (target == null)
			{
				return Decision.Rest;
			}
			var skills = GetSkills(GetAttackSkillScore).ToArray();
			var distance = unit.Position.HorizontalDistance(target.Position);
			var skill = GetFirstAvaliableSkill(skills, unit.AP, distance, target);
			if (skill != null && skill.Selector.RangeCast(unit, target) && controller.CanSeen(unit, target))
			{
				DecisionSkill = skill;
				DecisionPosition = target.Position;
				return Decision.Attack;
			}
			var points = GetPositionInfo(GetAttackRange(), target);
			var info = GetAvaliablePointInfo(points.ToList(), skills, target).FirstOrDefault();
			(points as IDisposable)?.Dispose();
			DecisionPosition = info != null ? info.position : target.Position;
			return Decision.Move;
		}

		public virtual AIStatus GetStatus(IEnumerable<IBattleComponent> enemys, IEnumerable<IBattleComponent> allys)
		{
			return enemys.Any() ? AIStatus.Attack : AIStatus.Rest;
		}

		public IBattleComponent GetTarget()
		{
			return GetTarget(controller.Unit.Where(t => t.HP > 0 && t.IsEnemy(unit)));
		}

		public IBattleComponent GetTarget(IEnumerable<IBattleComponent> enemys)
		{
			return enemys.OrderByDescending(GetAttackScore).FirstOrDefault();
		}

		/// <summary>
		/// 越近分數越高
		/// </summary>
		protected virtual float GetAttackScore(IBattleComponent target)
		{
			return 1f / (1f + unit.Position.HorizontalDistance(target.Position));
		}

		protected virtual float GetHealScore(IBattleComponent target)
		{
			return 1 - target.PercentageHP;
		}

		public virtual float GetAttackSkillScore(ISkillNode skill)
		{
			return skill.AffectedType == Affected.Enemy ? skill.BasicAttack : 0;
		}

		public virtual float GetHealSkillScore(ISkillNode skill)
		{
			return skill.AffectedType != Affected.Enemy ? 1 : 0;
		}

		public virtual void OnEvent(BattleEventType type, params object[] args)
		{
		}

		/// <summary>
		/// 取得所有技能攻擊距離 (Min, Max)
		/// </summary>
		public (float min, float max) GetAttackRange()
		{
			var result = (float.MaxValue, float.MinValue);
			foreach (var skill in unit.Skills)
			{
				if (skill.Selector != null)
				{
					var range = skill.Selector.GetAttackRange();
					if (range.Item1 < result.Item1) { result.Item1 = range.Item1; }
					if (range.Item2 > result.Item2) { result.Item2 = range.Item2; }
				}
			}
			return result;
		}

		/// <summary>
		/// 可使用且分數大於零的技能, 分數高的在前
		/// </summary>
		public IEnumerable<ISkillNode> GetSkills(Func<ISkillNode, float> score)
		{
			return unit.Skills
				.Where(s => s.Selector != null && s.ActionPointCost <= unit.AP && s.ManaCost <= unit.MP && unit.WeaponCheck(s.HurtType))
				.Select(s => (skill: (ISkillNode)s, score: score(s)))
				.Where(a => a.score > 0)
				.OrderByDescending(a => a.score)
				.Select(a => a.skill);
		}

		public List<(float, float)> GetSkillRanges(ISkillNode[] skills)
		{
			return skills.Select(s =>
			{
				var range = s.Selector.GetAttackRange();
				return (range.Item1, range.Item2 + unit.SkillRangeAdd);
			}).ToList();
		}

		public ISkillNode GetFirstAvaliableSkill(ISkillNode[] skills, int ap, float distance, IBattleComponent target)
		{
			for (int i = 0; i < skills.Length; i++)
			{
				var range = skills[i].Selector.GetAttackRange();
				if (skills[i].ActionPointCost <= ap
					&& distance + target.Radius >= range.Item1
					&& distance - target.Radius <= range.Item2 + unit.SkillRangeAdd)
				{
					return skills[i];
				}
			}
			return null;
		}

		/// <summary>
		/// 每個點在剩餘行動點數下可用的技能, 能出手且花費少的在前
		/// </summary>
		public IEnumerable<PointInfo> GetAvaliablePointInfo(List<PointInfo> infos, ISkillNode[] skills, IBattleComponent target)
		{
			foreach (var info in infos)
			{
				info.skill = GetFirstAvaliableSkill(skills, info.remainAP, info.distanceToEnemy, target);
				info.totalCostAP = (unit.AP - info.remainAP) + (info.skill?.ActionPointCost ?? 0);
			}
			return infos
				.OrderBy(info => info.skill == null)
				.ThenBy(info => info.totalCostAP)
				.ThenBy(info => info.distanceToEnemy);
		}

		/// <summary>
		/// 找所有距離 target 在 range 內且走得到的位置
		/// </summary>
		public IList<PointInfo> GetPositionInfo((float min, float max) range, IBattleComponent target,
			PointInfoModifyFunc infoModifyFunc = null)
		{
			var infos = PointInfoCollection.Get();
			var r = target.Radius + range.max + unit.SkillRangeAdd;
			pointGenerator.Width = pointGenerator.Height = r * 2;
			foreach (Vector3 point in pointGenerator.GetPoints())
			{
				var p = point + target.Position;
				if (target.Position.HorizontalDistance(p) < range.min) { continue; }
				if (!NavMesh.SamplePosition(p, out NavMeshHit hit, .25f, BattleController.AreaMask)) { continue; }
				if (unit.Position.HorizontalDistance(hit.position) > unit.MaxMoveRange) { continue; }
				if (!NavMesh.CalculatePath(unit.Position, hit.position, BattleController.AreaMask, path) || path.status != NavMeshPathStatus.PathComplete) { continue; }
				var distance = Utility.Extensions.HorizontalMagnitude(path.corners);
				if (distance > unit.MaxMoveRange) { continue; }
				var info = new PointInfo
				{
					position = hit.position,
					remainAP = unit.AP - Mathf.CeilToInt(distance / unit.MoveRangePerAP),
					distanceToEnemy = hit.position.HorizontalDistance(target.Position) - target.Radius
				};
				infoModifyFunc?.Invoke(ref info);
				infos.Add(info);
			}
			return infos;
		}
	}
}
