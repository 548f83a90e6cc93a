/*
 * Runs the start of one unit's action. It advances to the next unit and, unless that unit is
 * waiting, refreshes its properties and applies the HP and MP losses from its debuffs. A unit at
 * zero HP dies and is removed; otherwise a daze roll is made. Past turn 1, an undazed unit
 * recovers AP, reduced by debuffs and excess weight. The state moves on to SKIP_UNIT when the unit
 * is dazed, or to the result of GetNextState otherwise. Initialize must have loaded the formula
 * fields before OnEnable runs.
 */
using Fenratro.Data;
using Fenratro.Battle;
using Fenratro.Utility;
using Ninject;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
	public class BeginUnit : BattleStateMachine.BattleState, IInitializable, BattleStateMachine.INextEvent
	{
		[Inject]
		public IDataProvider data { private get; set; }

		FormulaItem fmWoundedHpLoss1;
		FormulaItem fmWoundedHpLoss2;
		FormulaItem fmPoisonedMpLoss1;
		FormulaItem fmPoisonedMpLoss2;
		FormulaItem fmPoisonedApLoss1;
		FormulaItem fmPoisonedApLoss2;
		FormulaItem fmSealedApLoss1;
		FormulaItem fmSealedAPLoss2;
		FormulaItem fmFrozenApLoss1;
		FormulaItem fmFrozenApLoss2;
		FormulaItem fmDazed1;
		FormulaItem fmDazed2;

		/// <summary>
		/// Each of the twelve formulas falls back to FormulaItem.Default when the key is missing,
		/// so the fields are never left null by this method.
		/// </summary>
		public void Initialize()
		{
			// 公式
			fmWoundedHpLoss1 = data.Get<FormulaItem>("fm_wounded_hploss_begin1") ?? FormulaItem.Default;
			fmWoundedHpLoss2 = data.Get<FormulaItem>("fm_wounded_hploss_begin2") ?? FormulaItem.Default;
			fmPoisonedMpLoss1 = data.Get<FormulaItem>("fm_poisoned_mploss_begin1") ?? FormulaItem.Default;
			fmPoisonedMpLoss2 = data.Get<FormulaItem>("fm_poisoned_mploss_begin2") ?? FormulaItem.Default;
			fmPoisonedApLoss1 = data.Get<FormulaItem>("fm_poisoned_aploss_begin1") ?? FormulaItem.Default;
			fmPoisonedApLoss2 = data.Get<FormulaItem>("fm_poisoned_aploss_begin2") ?? FormulaItem.Default;
			fmSealedApLoss1 = data.Get<FormulaItem>("fm_sealed_aploss_begin1") ?? FormulaItem.Default;
			fmSealedAPLoss2 = data.Get<FormulaItem>("fm_sealed_aploss_begin2") ?? FormulaItem.Default;
			fmFrozenApLoss1 = data.Get<FormulaItem>("fm_frozen_aploss_begin1") ?? FormulaItem.Default;
			fmFrozenApLoss2 = data.Get<FormulaItem>("fm_frozen_aploss_begin2") ?? FormulaItem.Default;
			fmDazed1 = data.Get<FormulaItem>("fm_dazed_begin1") ?? FormulaItem.Default;
			fmDazed2 = data.Get<FormulaItem>("fm_dazed_begin2") ?? FormulaItem.Default;
		}

		protected override void OnDisable()
		{
			// The input flag is reset before the base disable runs, whichever branch OnEnable left
			// through.
			fsm.ui.InputEmpty(false);
			base.OnDisable();
		}

		protected override async void OnEnable()
		{
			base.OnEnable();

            // Check lose?
            if (fsm.Controller.CheckLose())
            {
                return;
            }

            // Turn next unit
            fsm.Controller.NextUnit();
			// current
			var unit = fsm.CurrentUnit;

			// A waiting unit skips all refresh, damage and AP steps and goes straight to
			// GetNextState.
			if(!unit.IsWaiting)
			{
                // Refresh
                Helper.ApplyBattleUnitProperties(Formula.SharedScript, unit);
                
                unit.SkillRangeAdd = unit.Buffer.GetBattleProperty(BattleProperty.SkillRangeAdd);                

                // 受創Buff: 每回合開始時, HP連動降低
                ReduceHPDueToDebuff(unit, fmWoundedHpLoss1, fmWoundedHpLoss2, unit.Wounded, BattleProperty.Wounded, BattleProperty.HP);

                // 中毒Buff: 每回合開始時, MP連動降低
                ReduceHPDueToDebuff(unit, fmPoisonedMpLoss1, fmPoisonedMpLoss2, unit.Poisoned, BattleProperty.Poisoned, BattleProperty.MP);

				// Is Die?
				if(unit.HP <= 0)
				{
					// After the death is awaited and the unit removed, control falls through to
					// GetNextState, which returns SKIP_UNIT if Controller.Current has HP of 0 or
					// less.
					await unit.Die();
					fsm.Controller.Remove(unit);

					fsm.Controller.Print("MsgUnitDead", unit);
				}
				else
				{					
					fsm.AI.Current = unit;

					fsm.Controller.Print("MsgBeginUnit", unit);
					unit.IsUsingItem = false;

					// Dazed (致昏Buff): 每個回合開始嘗試暈眩判定
					bool isDazed = false;
					if (unit.Dazed > 0)
					{
						// The roll succeeds when Random.value * 100, a value in 0 to 100, is below
						// the formula result. A null result counts as 0 and never dazes. Full
						// (All) accumulation uses fmDazed2, and any other level uses fmDazed1.
						FormulaItem fmDazed = unit.GetDebufferAccumulate(BattleProperty.Dazed) == Accumulate.All ? fmDazed2 : fmDazed1;
						float value = Random.value * 100;
						if (value < (fmDazed?.Evaluate(("Dazed", unit.Dazed)) ?? 0))
						{
							isDazed = true;
						}
					}

					// AP recovery happens only from turn 2 on, and only when the unit is not
					// dazed; turn 1 just logs the starting stats.
					if (fsm.Controller.Turn > 1 && !isDazed)
					{
						// AP回復, 受中毒、封空、凍結Buff影響而降低, Min=1
						int apRecovericy = unit.APRecovery;
						if (unit.Poisoned > 0)
						{
							Accumulate accu = unit.GetDebufferAccumulate(unit.Poisoned);
							if (accu != Accumulate.None)
							{
								// For each debuff, Half accumulation picks formula 1, any other
								// non-None level picks formula 2, and None causes no loss.
								FormulaItem fmPoisonedApLoss = accu == Accumulate.Half ? fmPoisonedApLoss1 : fmPoisonedApLoss2;
								int dv = fmPoisonedApLoss.EvaluateToInt();
								apRecovericy -= dv;
								fsm.Controller.Print(
									"MsgReduceDueTo",
									unit,
									data.GetString($"{nameof(DataLocalKey.CharacterProperty)}{(int)BattleProperty.Poisoned}"),
									dv,
									data.GetString("APRecovery"));
							}
						}
						if (unit.Sealed > 0)
						{
							Accumulate accu = unit.GetDebufferAccumulate(unit.Sealed);
							if (accu != Accumulate.None)
							{
								FormulaItem fmSealedApLoss = accu == Accumulate.Half ? fmSealedApLoss1 : fmSealedAPLoss2;
								int dv = fmSealedApLoss.EvaluateToInt();
								fsm.Controller.Print(
									"MsgReduceDueTo",
									unit,
									data.GetString($"{nameof(DataLocalKey.CharacterProperty)}{(int)BattleProperty.Sealed}"),
									dv,
									data.GetString("APRecovery"));
								apRecovericy -= dv;
							}
						}
						if (unit.Frozen > 0)
						{
							Accumulate accu =  unit.GetDebufferAccumulate(unit.Frozen);
							if (accu != Accumulate.None)
							{
								FormulaItem fmFrozenApLoss = accu == Accumulate.Half ? fmFrozenApLoss1 : fmFrozenApLoss2;
								int dv = fmFrozenApLoss.EvaluateToInt();
								fsm.Controller.Print(
									"MsgReduceDueTo",
									unit,
									data.GetString($"{nameof(DataLocalKey.CharacterProperty)}{(int)BattleProperty.Frozen}"),
									dv,
									data.GetString("APRecovery"));
								apRecovericy -= dv;
							}
						}

						// 負重太重
						float heavy = (float)unit.Character.Equip.Weight / unit.Character.MaxWeight;
						// The weight ratio costs AP only above 1, as floor(ratio * 2 - 1). For
						// example, a weight of 120 against a maximum of 100 gives floor(1.4) = 1
						// AP, and 150 against 100 gives floor(2.0) = 2 AP.
						if (heavy> 1)
						{
							short heavyAp = System.Convert.ToInt16(System.Math.Floor(heavy * 2 - 1));							
							Logger.Log(unit + "負重太重扣除AP " + heavyAp);
							apRecovericy -= heavyAp;
						}						

						// Recovery is clamped to at least 1. For example, APRecovery 3 minus a
						// poison loss of 2 minus a weight loss of 2 gives -1, so the unit still
						// gains 1 AP.
						int maxValue = Mathf.Max(apRecovericy, 1);
						unit.AP += maxValue;						
						fsm.Controller.Print("MsgAddProp", unit, data.GetString($"{nameof(DataLocalKey.CharacterProperty)}{(int)BattleProperty.AP}"), maxValue);
					}
					else
					{                                                
						Logger.Log($"{unit} + 初始資料\r\n" +
							$"MaxHP = {unit.MaxHP}\r\n" +
							$"HP = {unit.HP}\r\n" +
							$"MaxAP = {unit.MaxAP}\r\n" +
							$"AP = {unit.AP}\r\n" +
							$"MaxMP = {unit.MaxMP}\r\n" +
							$"MP = {unit.MP}\r\n" +
							$"APRecovery = {unit.APRecovery}");
					}

					// FUNC
					unit.OnEvent(Fenratro.Battle.BattleEventType.BeginUnit);
					fsm.Controller.OnEvent(Fenratro.Battle.BattleEventType.BeginUnit);

					// 暈眩
					if (isDazed)
					{						
						fsm.Controller.Print(unit, "MsgLaunch",data.GetString($"{nameof(DataLocalKey.CharacterProperty)}{(int)BattleProperty.Dazed}") /*致昏*/);                        
						// A dazed unit jumps to SKIP_UNIT after its BeginUnit events fire, and the
						// 0.4f await is skipped.
						DelaySendEvent("SKIP_UNIT");
						return;
					}
					else
					{
						await 0.4f;
					}
				}
			}

			DelaySendEvent(GetNextState());
		}

		/// <summary>
		/// Applies a begin-of-unit loss for one debuff. It does nothing if the debuff value is 0 or
		/// less, or if its accumulation is None. Otherwise Half picks the first formula and any
		/// other level the second. `property` supplies the display name, and `p` is the stat that
		/// is printed as negative and reduced.
		/// </summary>
		void ReduceHPDueToDebuff(Fenratro.Battle.BattleUnit unit,FormulaItem halfThresholdFormula, FormulaItem fullThresholdFormula, int debuffValue, Fenratro.Battle.BattleProperty property, Fenratro.Battle.BattleProperty p)
		{
			if (debuffValue <= 0)
				return;
			var thresholdItem = unit.GetDebufferAccumulate(debuffValue);
			if (thresholdItem == Accumulate.None)
				return;

			int debuff = (thresholdItem == Accumulate.Half ? halfThresholdFormula : fullThresholdFormula).EvaluateToInt();
			var name = data.GetString($"{nameof(DataLocalKey.CharacterProperty)}{(int)property}");
			fsm.Controller.PrintProp(unit, name, p, -debuff);
			unit[p] -= debuff;
		}

        /// <summary>
        /// Pending creation and talk take priority over everything else. Otherwise a living current
        /// unit leads to FINISHED, and a dead one to SKIP_UNIT.
        /// </summary>
        public string GetNextState()
        {
            if (fsm.HasCreateInfo) return "CREATE";
            else if (fsm.HasTalk) return "TALK";
            else if (fsm.Controller.Current.HP > 0)
                return "FINISHED";

            return "SKIP_UNIT";
        }
    }
}
