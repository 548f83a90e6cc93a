/*
 * Ends a battle turn: every unit and then the controller receive an EndTurn event, and the state
 * chooses its next transition.
 */
using System.Linq;

using Fenratro.Battle;

namespace Fenratro.FSM.Battle
{
    public class EndTurn : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        public string GetNextState()
        {
            // Creation takes precedence over talk; otherwise the state sends NEXT when no
            // unprocessed unit is alive, else FINISHED.
            if (fsm.HasCreateInfo)
            {
                return "CREATE";
            }

            if (fsm.HasTalk)
            {
                return "TALK";
            }

            return fsm.Controller.UnprocessUnit.Count == 0
                || fsm.Controller.UnprocessUnit.All((unit) => unit.HP <= 0) ?
                "NEXT" : "FINISHED";
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            fsm.Controller.Print("MsgEndTurn", fsm.Controller.Turn);

            // Iterates a copy, so handlers that change the unit list do not disturb the loop.
            var list = new System.Collections.Generic.List<BattleUnit>(fsm.Controller.Unit);
            list.ForEach((unit) =>
            {
                unit.OnEvent(BattleEventType.EndTurn, fsm.Controller.Turn);
            });
            fsm.Controller.OnEvent(BattleEventType.EndTurn, fsm.Controller.Turn);

            DelaySendEvent(GetNextState());
        }
    }
}
