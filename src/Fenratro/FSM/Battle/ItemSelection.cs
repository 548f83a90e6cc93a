/*
 * Plays the item panel animation on enable and reverses it on disable; OnBattleItemUse sends
 * USE_ITEM whatever item it receives.
 */
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 消耗品選單
    /// </summary>
    public class ItemSelection : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            fsm.ui.DoAnimaion(true, false);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            fsm.ui.DoAnimaion(false, false);
            base.OnDisable();
        }

        private void OnBattleItemUse(InventoryEx item)
        {
            SendEvent("USE_ITEM");
        }
    }
}
