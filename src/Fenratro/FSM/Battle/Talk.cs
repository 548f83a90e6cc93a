/*
 * Hides the bottom panel and sends the stored talk arguments through the event router. On disable
 * it shows the panel again for non-AI turns and removes every transition this state holds.
 */
using Fenratro.Events;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 對話
    /// </summary>
    public class Talk : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            fsm.ui.PanelButtomActive(false);
            fsm.eventRouter.Send<TalkEventArgs>(fsm.talkArgs);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            fsm.ui.PanelButtomActive(!fsm.IsAI);

            var transition = transitions;

            foreach (var item in transition)
            {
                RemoveTransition(item);
            }
        }
    }
}
