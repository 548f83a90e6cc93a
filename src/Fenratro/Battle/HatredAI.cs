/*
 * Keeps a per-target hatred table for one battle unit and turns it into attack scores for the base
 * BattleAI's decision making. Hatred is raised by flat or percentage amounts, either for one
 * target or for every target already in the table. Targets are dropped when the controller reports
 * a unit removed. Evaluate caches the unit's attack range before the base evaluation, and
 * GetAttackScore reads that cached range to ignore targets that are too far away.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fenratro.Data;
using UnityEngine;
using Fenratro.Utility;

namespace Fenratro.Battle
{
	public class HatredAI : BattleAI, IHatredAI
	{
		private (float min, float max) currentAttackRange;

		public IDictionary<IBattleComponent, float> Hatred { get; private set; }

		private Dictionary<IBattleComponent, float> hatredTable = new Dictionary<IBattleComponent, float>();

		public HatredAI(IBattleComponent unit, BattleController controller) : base(unit, controller)
		{
			hatredTable = new Dictionary<IBattleComponent, float>();
			// The read-only view wraps hatredTable itself, so callers see later changes but cannot
			// write through it.
			Hatred = new ReadOnlyDictionary<IBattleComponent, float>(hatredTable);
			controller.UnitRemove += OnUnitRemove;
		}

		~HatredAI()
		{
			controller.UnitRemove -= OnUnitRemove;
		}

		private void OnUnitRemove(BattleUnit unit)
		{
			ClearHatred(unit);
		}

		public void AddHatred(int value)
		{
			// Only targets already in the table are changed. The keys are copied first so the
			// table can be written while looping.
			foreach (var key in hatredTable.Keys.ToArray())
			{
				hatredTable[key] = Mathf.Clamp(hatredTable[key] + value, 0, 10000);
			}
		}
		public void AddHatred(IBattleComponent target, int value)
		{
			if (!hatredTable.ContainsKey(target)) { hatredTable.Add(target, 0f); }
			hatredTable[target] = Mathf.Clamp(hatredTable[target] + value, 0, 10000);
		}
		public void AddHatredPercentage(int percentage)
		{
			foreach (var key in hatredTable.Keys.ToArray())
			{
				// Floored share of the current value. For example, hatred 150 at 20% adds
				// floor(30.0) = 30, giving 180.
				int additional = Mathf.FloorToInt(hatredTable[key] * (percentage * 0.01f));
				hatredTable[key] += additional;
			}
		}
		public void AddHatredPercentage(IBattleComponent target, int percentage)
		{
			if (hatredTable.ContainsKey(target))
			{
				int additional = Mathf.FloorToInt(hatredTable[target] * (percentage * 0.01f));
				hatredTable[target] += additional;
			}
		}
		public void ClearHatred()
		{
			hatredTable.Clear();
		}
		public void ClearHatred(IBattleComponent unit)
		{
			hatredTable.Remove(unit);
		}

		public override Decision Evaluate()
		{
			currentAttackRange = GetAttackRange();
			return base.Evaluate();
		}

		protected override float GetAttackScore(IBattleComponent target)
		{
			// Search radius is twice the max attack range, kept within 4 to 10. A max range of 3
			// gives 6, 1 gives 4, and 8 gives 10.
			var AIRange = (0, Mathf.Clamp(currentAttackRange.max * 2, 4f, 10f));
			//不在目標列表中為零
			if (!hatredTable.ContainsKey(target))
			{
				return 0;
			}
			//玩家與敵人距離太遠為零
			float distance = target.Position.HorizontalDistance(unit.Position);
			if (!distance.Between(AIRange))
			{
				return 0;
			}
			return hatredTable[target];
		}
		protected override float GetHealScore(IBattleComponent target)
		{
			// A target with PercentageHP 0.3 scores 0.7, so more injured targets score higher.
			return 1 - target.PercentageHP;
		}
	}
}
