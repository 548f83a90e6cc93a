/*
 * Move variant that walks the NPC to the single target in the MoveEventArgs. The target is first
 * snapped to ground found within half a unit above or below it, then passed to GoToTarget at the
 * args' speed. On completion the state marks itself finished and sends FINISHED. The args'
 * OnComplete runs on disable only if that completion happened, so an interrupted walk skips it.
 */
using BehaviourMachine;
using Fenratro.Features;
using System;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class OnGoingTarget : Move
    {
        [SerializeField]
        private Vector3 target;

        private Action onComplete;

        private bool isFinish;

        protected override void OnEnable()
        {
            isFinish = false;
            var args = fsm.eventArgs as MoveEventArgs;
            target = args.Target;
            onComplete = args.OnComplete;
            Initialize();
            RaycastHit hit = new RaycastHit();
            // 目的地射到地面
            if (Physics.Linecast(target + Vector3.up * 0.5f, target + Vector3.down * 0.5f, out hit))
            {
                target = hit.point;
            }
            // Unlike Move.OnEnable, comp is used without a null check, so the entity needs an
            // NpcMoveComponent here.
            comp.GoToTarget(target, args.Speed);
            comp.Strategy.MoveComplete += Strategy_MoveComplete;
            fsm.Animator.SetFloat(NpcAnimationComponent.Params.Speed, comp.MaxSpeed);
        }

        protected override void Strategy_MoveComplete()
        {
            isFinish = true;
            fsm.SendEvent(GlobalBlackboard.FINISHED);
        }

        protected override void OnDisable()
        {
            // Base cleanup unsubscribes and writes back the pose before the callback runs.
            base.OnDisable();
            if (isFinish)
            {
                onComplete?.Invoke();
            }
        }
    }
}
