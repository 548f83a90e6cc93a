/*
 * Clears unit focus, awaits the controller's Process, then sends CREATE before TALK before
 * FINISHED; this order differs from Move's.
 */
namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 展示技能效果
    /// </summary>
    public class PerformAttack : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
    {
        public string GetNextState()
        {
            if (fsm.HasCreateInfo)
            {
                return "CREATE";
            }
            else if (fsm.HasTalk)
            {
                return "TALK";
            }
            else
            {
                return "FINISHED";
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
            Perform();
        }

        private async void Perform()
        {
            await fsm.Controller.Process();

            SendEvent(GetNextState());
        }
    }
}
