/*
 * Airborne state for the player: on enable it switches the collider to fall friction, raises the
 * fall animation flag and seeds velocity from the body. OnMove steers that velocity, physics steps
 * send WATER or FINISHED, and the jump key can chain another Jump. On disable it raises the
 * landing flag and makes the body kinematic for 0.01 s through Game.Updater.Delay.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using RootMotion.FinalIK;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class Fall : PlayerState
    {
        [SerializeField]
        private float fallMoveForce = 3;

        [SerializeField]
        private float hurtHeight = 10;

        private float startFallHeight;

        private float endFallHeigjt;

        private Vector3 originalVelocity;

        private Vector3 vv;

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.animation.Fall = true;
            // This clears a JumpStop trigger that is still pending, so it is not consumed during
            // the fall.
            fsm.animation.Animator.ResetTrigger(PlayerAnimationComponent.Params.JumpStop);
            fsm.collider.material = fsm.fallFriction;
            velocity = fsm.target.velocity;

            originalVelocity = fsm.target.velocity;
            startFallHeight = Game.PlayerFSM.Player.transform.position.y;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            fsm.animation.JumpStop = true;
            fsm.animation.Animator.ResetTrigger(PlayerAnimationComponent.Params.Jump);
            fsm.animation.Animator.ResetTrigger(PlayerAnimationComponent.Params.Fall);

            fsm.target.isKinematic = true;
            Game.Updater.Delay(() =>
            {
                fsm.target.isKinematic = false;
            },
            0.01f);
        }

        internal override void OnMove(Vector2 direction)
        {
            var addVector = fsm.GetForwardVector(direction);
            if (fsm.groundHitCount > 0)
            {
                // While touching ground, the first hit's normal is added to the unit input
                // direction and the sum is renormalised, which tilts the steering away from the
                // surface. For example, input (1,0,0) on normal (0,1,0) gives about (0.71,0.71,0).
                addVector = fsm.FirstHit.normal + addVector.normalized;
                addVector = addVector.normalized;
            }
            vv = addVector;
            if (fsm.isSlope)
            {
                addVector = fsm.FirstHit.normal;
                addVector.y = 0;
                addVector = Vector3.ProjectOnPlane(addVector, fsm.FirstHit.normal);
                velocity = addVector;
            }
            else
            {
                Vector3 vector = new Vector3(addVector.x, 0, addVector.z);
                // Elsewhere only the horizontal direction is kept, and velocity grows by
                // fallMoveForce times the fixed step. With 3 and a 0.02 s step, it gains 0.06 per
                // call.
                velocity = velocity + Time.fixedDeltaTime * vector.normalized * fallMoveForce;
            }
        }

        private void FixedUpdate()
        {
            // The water check requires being off the ground, so it and FINISHED never fire in the
            // same step. Landing on a slope keeps the player in Fall.
            if(fsm.CheckSwim() && fsm.CheckWater() && !fsm.isGrounded)
            {
                SendEvent("WATER");
            }
            if (fsm.isGrounded && !fsm.isSlope)
            {
                SendEvent("FINISHED");
            }
        }

        internal override void OnKeyDown(InputEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Jump)
            {
                fsm.Jump();
            }
        }

        private void OnDrawGizmos()
        {
            if (!enabled)
                return;

            Gizmos.DrawLine(fsm.target.position, fsm.target.position + this.velocity);
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(fsm.target.position, fsm.target.position + vv);
        }
    }
}
