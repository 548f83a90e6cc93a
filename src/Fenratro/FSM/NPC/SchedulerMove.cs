/*
 * Scheduled walk to a point, with the target, speed and callback taken from the MoveEventArgs.
 * OnEnable returns early while the main game state is UIOpen. Otherwise it snaps the target to
 * ground and calls Walk, which lets FixedUpdate run only once the machine is in Idle or
 * SchedulerMove. Each physics step moves the rigidbody horizontally toward the target, adjusts its
 * height to step-layer ground, and copies the result into the entity's position components.
 * OnDisable freezes the body and runs the callback.
 */
using BehaviourMachine;
using Fenratro.FSM.Main;
using Fenratro.Flow;
using Fenratro.Utility;
using DG.Tweening;
using Fenratro.Features;
using System;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class SchedulerMove : NPCState
    {
        [SerializeField]
        private float speed = 1;

        [DisplayName("階梯高度")]
        public float stepHeight = 0.5f;

        [DisplayName("偵測階梯")]
        public float maxDistance = 1f;

        [SerializeField]
        private LayerMask stepMask;

        [SerializeField]
        private Vector3 target;

        private Action onComplete;
        private Rigidbody rigidbody;
        private NpcMoveComponent pos;
        private PositionComponent positionComponent;
        /// <summary>
        /// Gates FixedUpdate. Walk clears it and sets it again only when walking may begin.
        /// </summary>
        private bool readyToWalk = true;

        protected override void OnEnable()
        {
            if (Game.FSM.enabledState is UIOpen)
            {
                return;
            }

            var args = fsm.eventArgs as MoveEventArgs;
            target = args.Target;
            // Used both as the animator's Speed value and as units per second in FixedUpdate.
            speed = args.Speed;
            onComplete = args.OnComplete;

            RaycastHit hit = new RaycastHit();
            // 目的地射到地面
            if (Physics.Linecast(target + Vector3.up * 0.5f, target + Vector3.down * 0.5f, out hit))
            {
                target = hit.point;
            }

            var comp = fsm.Entity.GetComponent<NpcAnimationComponent>();
            if (comp != null)
            {
                comp.StopCustom();
            }

            // The fields below are set within this same call, so they are ready before the next
            // FixedUpdate sees readyToWalk.
            Walk();
            rigidbody = fsm.Object.GetComponent<Rigidbody>();
            rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
            pos = fsm.Entity.GetComponent<NpcMoveComponent>();
            positionComponent = fsm.Entity.GetComponent<PositionComponent>();
        }

        protected override void OnDisable()
        {
            // NPC消失，fsm.Object == null
            if (fsm.Object != null && rigidbody != null)
            {
                rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            }
            onComplete?.Invoke();
        }

        private void Walk()
        {
            readyToWalk = false;
            if (fsm.enabledState is Idle || fsm.enabledState is SchedulerMove)
            {
                fsm.Animator.SetFloat(NpcAnimationComponent.Params.Speed, speed);
                readyToWalk = true;
            }
            else
            {
                // Schedules Walk again after 0.2 seconds and logs an error on each retry until the
                // state check passes.
                new Timer(0.2f, Walk).Start();
                Logger.LogError(fsm.name + "還沒準備好要執行走路的排程，稍等一下！");
            }
        }

        private void FixedUpdate()
        {
            if (!readyToWalk)
            {
                return;
            }

            if (fsm.Object == null)
            {
                Logger.LogError(fsm.name + " 停止移動 失敗");
                SendEvent(GlobalBlackboard.FINISHED);
                return;
            }

            // Only horizontal distance counts. Height comes from the ground probe below.
            Vector3 dir = target - fsm.Object.transform.position;
            dir.y = 0;

            // 0.01 is a squared distance, so arrival means within 0.1 units.
            if (dir.sqrMagnitude <= 0.01f)
            {
                SendEvent(GlobalBlackboard.FINISHED);
                return;
            }

            Vector3 pos = rigidbody.transform.position;
            // Example: speed 2 with a 0.02 s physics step moves 0.04 units.
            Vector3 velocity = dir.normalized * speed * Time.deltaTime;
            rigidbody.transform.forward = velocity.normalized;

            // Vertical correction. It stays 0 when the probe hits nothing, so the body keeps its
            // height.
            float mode = 0;
            //偵測地面位置

            Ray ray = new Ray(pos + Vector3.up * maxDistance, Vector3.down);
            // Example: body y 0, maxDistance 1, stepHeight 0.5 and ground at 0.2 give a hit
            // distance of 0.3, so mode = 1 - 0.8 = 0.2 lifts the body onto the step.
            if (Physics.SphereCast(ray, stepHeight, out RaycastHit hit,
                maxDistance * 2, stepMask))
            {
                mode = ray.origin.y + Vector3.down.y * (hit.distance + stepHeight);
                mode -= pos.y;
            }

            Vector3 additionalVelocity = pos + velocity;

            // Shortens the final step so the body stops on the target instead of passing it.
            if (dir.sqrMagnitude < velocity.sqrMagnitude)
            {
                additionalVelocity = pos + dir;
            }

            Vector3 nextPos = additionalVelocity + Vector3.up * mode;

            rigidbody.MovePosition(nextPos);

            // this.pos is the NpcMoveComponent field, which the local pos above shadows. When the
            // field is set, both components receive the same position and facing.
            if (this.pos != null)
            {
                this.positionComponent.Position = this.pos.Position = nextPos;
                this.positionComponent.Forward = this.pos.Forward = fsm.Object.transform.forward;
            }
        }
    }
}
