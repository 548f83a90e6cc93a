/*
 * Closes one unit's action. A living unit that is not waiting loses 10 hatred percentage if its AI
 * tracks hatred, recovers HP and MP, and fires EndUnit events before the state chooses its next
 * transition.
 */
using System.Linq;
using UnityEngine;

using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.FSM.Battle
{
    public class EndUnit : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        /// <summary>
        /// Recovery formulas loaded in Start; when either is null, OnEnable falls back to built-in
        /// expressions.
        /// </summary>
        private FormulaItem hpRecovery;
        private FormulaItem mpRecovery;

        private void Start()
        {
            hpRecovery = fsm.data.Get<FormulaItem>("fm_EndUnit_hpRecovery");
            mpRecovery = fsm.data.Get<FormulaItem>("fm_EndUnit_mpRecovery");
        }

        public string GetNextState()
        {
            if (fsm.HasCreateInfo)
            {
                return "CREATE";
            }

            if (fsm.HasTalk)
            {
                return "TALK";
            }

            // The opposite of EndTurn's rule: NEXT while any unprocessed unit is alive, else
            // FINISHED.
            return fsm.Controller.UnprocessUnit.Any((unit) => unit.HP > 0) ? "NEXT" : "FINISHED";
        }

        protected override void OnEnable()
        {
            BattleUnit unit = fsm.Controller.Current;
            fsm.ui.InputEmpty(true);
            // On a detected loss, the state returns without sending any next event.
            if (fsm.Controller.CheckLose()) return;

            if (!unit.IsWaiting && !unit.IsDead)
            {
                if(unit.AI is IHatredAI ai)
                {
                    ai.AddHatredPercentage(-10);
                }
                Helper.ApplyBattleUnitProperties(Formula.SharedScript,unit);

                // Fallback example: AP 3 and MaxHP 200 give floor(1 + 3 + 4) = 8 HP.
                int flatHpRecovery = hpRecovery == null ?
                    Mathf.FloorToInt(1 + unit.AP + unit.MaxHP * 0.02f) :
                    hpRecovery.EvaluateToInt();

                // Fallback example: AP 3 and MaxMP 50 give floor(1 + 3 + 2) = 6 MP.
                int flatMpRecovery = mpRecovery == null ?
                    Mathf.FloorToInt(1 + unit.AP + unit.MaxMP * 0.04f) :
                    mpRecovery.EvaluateToInt();

                string cause = string.Format(fsm.data.GetString("MsgEndUnit"), string.Empty);
                // Recovery applies only to a pool below its maximum, and the full flat amount is
                // then added and logged.
                if (unit.HP < unit.MaxHP)
                {
                    string hp = fsm.data.GetString("CharacterProperty" + (int)CharacterProperty.HP);
                    unit.HP += flatHpRecovery;
                    fsm.Controller.Print("MsgAddDueTo", unit, cause, hp, flatHpRecovery);
                }
                if (unit.MP < unit.MaxMP)
                {
                    string mp = fsm.data.GetString("CharacterProperty" + (int)CharacterProperty.MP);
                    unit.MP += flatMpRecovery;
                    fsm.Controller.Print("MsgAddDueTo", unit, cause, mp, flatMpRecovery);
                }
                unit.OnEvent(BattleEventType.EndUnit);
                fsm.Controller.OnEvent(BattleEventType.EndUnit);
                fsm.Controller.Print("MsgEndUnit", unit);
            }
            DelaySendEvent(GetNextState());
        }
    }
}
