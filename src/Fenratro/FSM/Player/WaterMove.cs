/*
 * Player state for moving in water before swimming starts. Each physics step sends WATER once
 * CheckSwim passes and FINISHED once the player is grounded. Input becomes velocity along
 * fsm.GetForwardVector at the current move speed, without calling the base OnMove.
 */
using Fenratro.FSM.Player;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class WaterMove : PlayerState
    {
        [SerializeField]
        private float swimWaterHeight = 1;

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        private void FixedUpdate()
        {
            // Both checks run on every step, so WATER and FINISHED can both be sent in the same
            // step.
            if (fsm.CheckSwim())
            {
                SendEvent("WATER");
            }

            if (fsm.isGrounded)
            {
                SendEvent("FINISHED");
            }
        }

        internal override void OnMove(Vector2 diretion)
        {
            Vector3 forward = fsm.GetForwardVector(diretion);
            velocity = forward * fsm.currentMoveSpeed;
            // With no input, the rotation is left unchanged instead of turning toward a zero
            // vector.
            if (forward != Vector3.zero)
            {
                fsm.Rotate(forward);
            }
        }

        internal override float AirHeight => 0;
    }
}
