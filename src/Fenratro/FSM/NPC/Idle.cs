/*
 * Idle NPC state: on enable it sets the animator's Speed parameter to zero and tells the entity's
 * NpcMoveComponent to stand. Both steps are skipped when the NPC's GameObject is missing or
 * inactive.
 */
using Fenratro.Features;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class Idle : NPCState
    {
        protected override void OnEnable()
        {
            if (fsm.Object == null || !fsm.Object.activeSelf)
            {
                return;
            }

            fsm.Animator.SetFloat(NpcAnimationComponent.Params.Speed, 0f);

            // A null Entity or a missing move component skips the Stand call without error.
            var nav = fsm.Entity?.GetComponent<NpcMoveComponent>();
            nav?.Stand();
        }

        private void Update()
        {
        }

        private IEnumerator Delay()
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(5, 10));
            SendEvent(NPCStateMachine.MOVE);
        }
    }
}
