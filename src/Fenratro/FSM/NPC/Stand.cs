/*
 * Idle variant that waits for the current move item's StandTime and then sends MOVE. With no move
 * item, it sends INTERRUPT instead. OnDisable stops the pending coroutine, so leaving Stand early
 * cancels the MOVE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class Stand : Idle
    {
        private Coroutine corWalk;

        protected override void OnEnable()
        {
            base.OnEnable();
            var move = fsm.Entity.GetComponent<Features.MoveItemComponent>();
            if (move.Item != null)
            {
                corWalk = StartCoroutine(Walk(move.Item.StandTime));
            }
            else
            {
                SendEvent(NPCStateMachine.INTERRUPT);
            }
        }

        protected override void OnDisable()
        {
            // Runs Idle's disable handling before stopping the coroutine.
            base.OnDisable();
            if (corWalk != null)
            {
                StopCoroutine(corWalk);
            }
        }

        private IEnumerator Walk(float time)
        {
            yield return new WaitForSeconds(time);
            fsm.SendEvent(NPCStateMachine.MOVE);
        }
    }
}
