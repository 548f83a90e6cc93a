/*
 * Sets the unit's UseItem animation flag, awaits the controller's Process, then sends TALK if talk
 * is pending and FINISHED otherwise.
 */
using UnityEngine;
using Fenratro.Components;
using Fenratro.Features;
using Fenratro.Utility;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 使用道具
    /// </summary>
    public class UseItem : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            var component = fsm.Controller.Current.Owner.GetComponent<BattleAnimationComponent>();
            component.UseItem = true;
            Perform();
        }

        private async void Perform()
        {
            await fsm.Controller.Process();

            if (fsm.HasTalk)
            {
                SendEvent("TALK");
            }
            else
            {
                SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
            }
        }
    }
}
