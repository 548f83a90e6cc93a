/*
 * Patrol walk state for an NPC driven by its NpcMoveComponent. OnEnable picks a route routine from
 * the current move item's MoveType, sets the animator walking and subscribes to the strategy's
 * MoveComplete, which sends FINISHED. A missing component finishes at once, and a missing item or
 * a None type sends INTERRUPT. While enabled, Update eases the model's facing toward the
 * component's Forward, and FixedUpdate snaps the rigidbody onto step-layer ground below the
 * component's Position. OnDisable freezes the body and writes the final pose back into the
 * component.
 */
using BehaviourMachine;
using Fenratro.Features;
using System;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class Move : NPCState
    {
        [SerializeField]
        private float speed = 1f;

        /// <summary>
        /// Height above the component's position where the ground probe starts in FixedUpdate.
        /// </summary>
        [DisplayName("階梯高度")]
        public float stepHeight = 0.5f;

        /// <summary>
        /// Only colliders on these layers count as ground for the probe.
        /// </summary>
        [DisplayName("階梯 Layer")]
        public LayerMask stepMask;

        /// <summary>
        /// The probe is cast for twice this distance, measured down from its origin.
        /// </summary>
        [DisplayName("偵測階梯")]
        public float maxDistance = 1f;

        /// <summary>
        /// Multiplied by frame time to give the per-frame lerp fraction in Update. A product above
        /// 1 snaps straight to the target facing.
        /// </summary>
        [DisplayName("轉向速度")]
        [SerializeField]
        private float rotationSpeed = 1;

        /// <summary>
        /// Serialized so the last probe hit point from FixedUpdate can be inspected.
        /// </summary>
        [SerializeField]
        private Vector3 targetPosition;

        [SerializeField]
        private bool useRigidbody = true;

        /// <summary>
        /// Fetched from the entity each time the state enables. While it is null, Update and
        /// FixedUpdate do nothing.
        /// </summary>
        protected NpcMoveComponent comp;
        private Rigidbody rigidbody;
        /// <summary>
        /// Set only when Initialize found an active GameObject and took its rigidbody. OnDisable
        /// uses it to decide whether to restore the body and write back the pose.
        /// </summary>
        private bool isIni;

        protected override void OnEnable()
        {
            // Initialize must run first, because it fetches comp, which the checks and the switch
            // below read.
            Initialize();
            if (comp == null)
            {
                Strategy_MoveComplete();
                return;
            }
            if (comp.item.Item == null || comp.item.Item.MoveType == Data.MoveType.None)
            {
                fsm.SendEvent("INTERRUPT");
                return;
            }

            fsm.Animator.SetFloat(NpcAnimationComponent.Params.Speed, 1);

            // Each listed MoveType starts a different route on the component. Any other value
            // starts no route but still subscribes for completion.
            switch (comp.item.Item.MoveType)
            {
                case Data.MoveType.OrderLoop:
                    comp.OrderWalk();
                    break;

                case Data.MoveType.Reverse:
                    comp.Reverse();
                    break;

                case Data.MoveType.OnePointRandom:
                    comp.RandomRange();
                    break;

                case Data.MoveType.RandomWalk:
                    comp.RandomPoint();
                    break;

                default:
                    break;
            }
            // OnDisable removes this handler, so a completion that arrives after leaving the state
            // does not send FINISHED.
            comp.Strategy.MoveComplete += Strategy_MoveComplete;
        }

        protected void Initialize()
        {
            if (fsm.Object != null && fsm.Object.activeSelf)
            {
                fsm.Animator.SetTrigger(NpcAnimationComponent.Params.LeaveCustom);
                rigidbody = fsm.Object.GetComponent<Rigidbody>();
                // Rotation is frozen so contacts cannot tip the body over, while position stays
                // free for FixedUpdate. OnDisable switches this back to FreezeAll.
                rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
                isIni = true;
            }
            // Runs even when the GameObject is missing or inactive, so comp can be set while isIni
            // stays false.
            comp = fsm.Entity.GetComponent<NpcMoveComponent>();
        }

        protected override void OnDisable()
        {
            if (isIni)
            {
                rigidbody.constraints = RigidbodyConstraints.FreezeAll;
                fsm.Animator.SetFloat(NpcAnimationComponent.Params.Speed, 0f);
                if (comp != null)
                {
                    // Copies the model's final pose into the component, so the entity keeps the
                    // place where the walk stopped.
                    comp.Position = fsm.Object.transform.position;
                    comp.Forward = fsm.Object.transform.forward;
                    comp.Strategy.MoveComplete -= Strategy_MoveComplete;
                }
                isIni = false;
            }
            // Covers a subscription made while isIni was false. Removing a handler that is not
            // attached to a C# event does nothing.
            if (comp != null && comp.Strategy != null)
            {
                comp.Strategy.MoveComplete -= Strategy_MoveComplete;
            }
        }

        /// <summary>
        /// Virtual so that a subclass can record completion before it reports FINISHED.
        /// </summary>
        protected virtual void Strategy_MoveComplete()
        {
            fsm.SendEvent(GlobalBlackboard.FINISHED);
        }

        private void Update()
        {
            if (fsm.Object == null || comp == null)
            {
                return;
            }

            // Dropping y makes the model turn only around the vertical axis.
            Vector3 forward = comp.Forward;
            forward.y = 0;

            // Example: rotationSpeed 1 at 50 fps gives t = 0.02, so each frame moves the facing 2%
            // of the remaining way toward the target.
            Vector3 nextDir = NewLerp(fsm.Object.transform.forward, forward,
                rotationSpeed * Time.deltaTime);

            fsm.Object.transform.forward = nextDir;
        }

        /// <summary>
        /// Component-wise interpolation with t clamped to the range 0 to 1. The result is not
        /// renormalized before it is used as a direction.
        /// </summary>
        private Vector3 NewLerp(Vector3 a, Vector3 b, float t)
        {
            if (t < 0f)
            {
                t = 0f;
            }
            else if (t > 1f)
            {
                t = 1f;
            }

            a.x += (b.x - a.x) * t;
            a.y += (b.y - a.y) * t;
            a.z += (b.z - a.z) * t;

            return a;
        }

        /// <summary>
        /// A sphere of the component's radius is cast down from stepHeight above the logical
        /// position. On a hit, the target is one radius below the sphere's center at contact.
        /// Example: position y 0, stepHeight 0.5, radius 0.3 and ground at 0.1 give a hit distance
        /// of 0.1 and a target y of 0.5 - 0.4 = 0.1. With no hit, the target is the logical
        /// position itself.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (fsm.Object != null && comp != null)
            {
                Vector3 pos = comp.Position;
                Ray ray = new Ray(pos + Vector3.up * stepHeight, Vector3.down);
                RaycastHit hit;
                Vector3 target = Physics.SphereCast(ray, comp.Radius, out hit, maxDistance * 2, stepMask) ? (ray.origin + ray.direction * (hit.distance + comp.Radius)) : pos;

                // MovePosition moves the body through the physics step, while the other branch
                // teleports it by setting the position directly.
                if (useRigidbody)
                {
                    rigidbody?.MovePosition(target);
                }
                else
                {
                    rigidbody.position = target;
                }
                targetPosition = hit.point;
            }
        }
    }
}
