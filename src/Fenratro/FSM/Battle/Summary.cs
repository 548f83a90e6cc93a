/*
 * Summary state whose enable and disable only call the base class.
 */
namespace Fenratro.FSM.Battle
{

    /// <summary>
    /// 總結
    /// </summary>
    public class Summary : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
