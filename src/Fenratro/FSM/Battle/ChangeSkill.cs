/*
 * Calls DoAnimaion with a second argument of true on entering this state and false on leaving it.
 */
namespace Fenratro.FSM.Battle
{
    public class ChangeSkill : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.ui.DoAnimaion(false,true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            fsm.ui.DoAnimaion(false, false);
        }
    }

}
