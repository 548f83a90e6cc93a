/*
 * Pause state: on enable it idles the entity's steerer if there is one, then sends FINISHED after
 * five seconds.
 */
using BehaviourMachine;
using Fenratro.Features.Steering;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class Interrupt : NPCState
    {
        protected override void OnEnable()
        {
            fsm.Entity.GetComponent<SteererComponent>()?.Idle();
            // Earlier coroutines are stopped first, so entering the state again restarts the
            // five-second count rather than running two timers.
            StopAllCoroutines();
            StartCoroutine(ChangeState());
        }

        private IEnumerator ChangeState()
        {
            yield return new WaitForSeconds(5);
            SendEvent(GlobalBlackboard.FINISHED);
        }
    }
}
