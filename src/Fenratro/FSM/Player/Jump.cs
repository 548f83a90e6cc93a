/*
 * Jump phase: it keeps the body's velocity on enable and sends FINISHED after jumpTime seconds.
 * Stick input only rotates the player and does not change velocity.
 */
using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class Jump : PlayerState
    {
        public float jumpTime = 0.1f;

        protected override void OnEnable()
        {
            base.OnEnable();
            Wait();
            velocity = fsm.target.velocity;
        }

        private async void Wait()
        {
            await AsyncTools.GetAwaiter(jumpTime);
            SendEvent("FINISHED");
        }

        internal override void OnMove(Vector2 diretion)
        {
            var forward = fsm.GetForwardVector(diretion);
            if (forward != Vector3.zero)
            {
                fsm.Rotate(forward);
            }
        }
    }
}
