/*
 * Turns the NPC toward the target in the MoveEventArgs, then sends SCHEDULERMOVE with the same
 * args, so the scheduled walk begins facing its goal. The turn is run by a flow graph whose output
 * is an NpcNavRotateAction, given the entity and the look rotation's Euler angles. Its Completed
 * callback marks the turn finished. Leaving the state before that sets LeaveTrun on the
 * NpcAnimationComponent and pauses the sequence.
 */
using DG.Tweening;
using Fenratro.Flow;
using System;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class ScTurnToTarget : NPCState
    {
        private Sequence sequence;
        private bool isFinish;

        protected override void OnEnable()
        {
            isFinish = false;
            MoveEventArgs args = fsm.eventArgs as MoveEventArgs;
            Vector3 target = args.Target;
            sequence = DOTween.Sequence();
            // The full Euler angles include pitch when the target is higher or lower than the NPC.
            Vector3 eulerAngles = Quaternion.LookRotation(target - fsm.Object
                .transform.position).eulerAngles;
            var fg = new BaseFlowGraph();
            fg.AddVariableIfNotFound<Artemis.Entity>().SetValue(fsm.Entity);
            fg.Output = new NpcNavRotateAction()
            {
                vector = eulerAngles,
                Completed = () =>
                {
                    isFinish = true;
                    fsm.SendEvent(NPCStateMachine.SCHEDULERMOVE, args);
                }
            };
            fg.GetValue();
        }

        protected override void OnDisable()
        {
            if (!isFinish)
            {
                fsm.Entity.GetComponent<Features.NpcAnimationComponent>().LeaveTrun = true;
                sequence.Pause();
            }
        }
    }
}
