/*
 * Running state for the player. Each OnMove call turns stick input into a forward vector times the
 * machine's current move speed, then decides whether to stay. Weak input at high speed sends
 * BRAKES, a near-still body sends FINISHED, and leaving flat ground sends WATER or FALL. While
 * grounded it zeroes velocity when every ground contact is too steep, and sets the ground IK
 * weight from the Thrust status. The jump key sends JUMP.
 */
using Fenratro;
using Fenratro.Controller;
using Fenratro.Data;
using RootMotion.FinalIK;
using UnityEngine;
using Input = UnityEngine.Input;
using Fenratro.UI;
using Fenratro.Features;
using MoreLinq;

#pragma warning disable CS0618
namespace Fenratro.FSM.Player
{
    public class Move : PlayerState
    {
        [DisplayName("一段跑最大速度")]
        public float forward1stSpeedMax = 2.5f;

        [DisplayName("二段跑最大速度")]
        public float forward2ndSpeedMax = 5;

        [DisplayName("實際移動速度倍數")]
        public float forwardRate = 2.6f;

        [DisplayName("起步時的加速度")]
        public float startRate = 5f;

        [DisplayName("停止時的加速度")]
        public float stopRate = 10f;

        [DisplayName("旋轉速度")]
        public float rotateSpeed = 20;

        [DisplayName("階梯高度")]
        public float stepHeight = 0.5f;

        [DisplayName("偵測階梯")]
        public float maxDistance = 1;

        /// <summary>
        /// 正在移動的速度
        /// </summary>
        private float forwardSpeed;

        private bool isAddSpeed = false;

        private bool isAutoRun = false;

        private Vector3 playerNewForward = Vector3.zero;

        private Vector3 moveVector;

        private bool playingRunStop;

        private NpcMoveComponent comp;

        private RaycastHit hit;

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.collider.material = fsm.moveFriction;
            playingRunStop = false;
        }

        internal override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Jump)
            {
                SendEvent("JUMP");
            }
        }

        internal override void OnMove(Vector2 keyDir)
        {
            // Input below 0.25 counts as released. Braking only starts when current speed exceeds
            // brakesSpeed and the body moves faster than 2 units per second; otherwise the checks
            // below still run.
            if(keyDir.magnitude < 0.25f)
            {
                if (fsm.currentMoveSpeed > fsm.brakesSpeed && fsm.target.velocity.magnitude > 2)
                {
                    SendEvent("BRAKES");
                    return;
                }
            }
            // When the body has nearly stopped, FINISHED is sent and velocity is left as it was
            // for this call.
            if(fsm.target.velocity.magnitude < 0.1f)
            {
                SendEvent("FINISHED");
            }
            else
            {
                var forward = fsm.GetForwardVector(keyDir);
                velocity = forward * fsm.currentMoveSpeed;
                if (fsm.isGrounded && !fsm.isSlope)
                {
                    var slopeHitCount = 0;
                    // This counts ground hits whose normal is at least slopeDegreeLimit from
                    // straight up. With a 45 degree limit, a 50 degree face counts and a flat
                    // floor does not.
                    for (int i = 0; i < fsm.groundHitCount; i++)
                    {
                        if (Vector3.Angle(Vector3.up, fsm.groundHit[i].normal) >= fsm.slopeDegreeLimit)
                        {
                            ++slopeHitCount;
                        }
                    }
                    var ray = new Ray(fsm.target.position, Vector3.down);
                    // Equal counts mean no contact is walkable, which includes the case of no hits
                    // at all, so velocity is zeroed for this call.
                    if (slopeHitCount == fsm.groundHitCount)
                    {
                        velocity = Vector3.zero;
                    }
                    else
                    {
                        var closetHit = fsm.ClosetHit;
                        if (closetHit.point != Vector3.zero)
                        {
                            var closetPoint = closetHit.point;
                        }
                    }

                    // Ground IK is off while Thrust is consuming and on otherwise, so foot
                    // placement only runs outside a boost.
                    if(fsm.thrust.status == Thrust.Status.Consume)
                    {
                        fsm.groundIK.weight = 0;
                    }
                    else
                    {
                        fsm.groundIK.weight = 1;
                    }
                }
                else
                {
                    // When leaving flat ground, WATER is chosen if the machine reports water,
                    // otherwise FALL. The return skips the rotation below.
                    SendEvent(fsm.isWater ? "WATER" : "FALL");
                    return;
                }
                fsm.Rotate(forward);
                transform.forward = forward;
            }
        }

        /// <summary>
        /// Editor gizmos draw wire spheres of collider radius at both ends of the forward sweep, a
        /// dot and normal line for each forward hit, and a ground probe line twice groundThreshold
        /// long.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(fsm.forwardRay.origin, fsm.collider.radius);
            Gizmos.DrawWireSphere(fsm.forwardRay.origin + fsm.forwardRay.direction * fsm.forwardRaycastDistance, fsm.collider.radius);
            for (int i = 0; i < fsm.forwardHitCount; i++)
            {
                Gizmos.DrawSphere(fsm.forwardHit[i].point, 0.1f);
                Gizmos.DrawLine(fsm.forwardHit[i].point, fsm.forwardHit[i].point + fsm.forwardHit[i].normal);
            }
            Gizmos.DrawLine(fsm.target.position, fsm.target.position + Vector3.down * fsm.groundThreshold * 2);
            Gizmos.DrawSphere(hit.point, 0.1f);
        }
    }
}
