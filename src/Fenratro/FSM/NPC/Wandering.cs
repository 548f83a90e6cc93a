/*
 * Starts the steerer's wander if the entity has a SteererComponent, then sends FINISHED after ten
 * seconds. Earlier coroutines are stopped first, so re-entering the state restarts the count.
 */
using BehaviourMachine;
using Fenratro.Features.Steering;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class Wandering : NPCState
    {
        protected override void OnEnable()
        {
            fsm.Entity.GetComponent<SteererComponent>()?.Wander();
            StopAllCoroutines();
            StartCoroutine(ChangeState());
        }

        IEnumerator ChangeState()
        {
            yield return new WaitForSeconds(10);
            SendEvent(GlobalBlackboard.FINISHED);
        }
    }
}
