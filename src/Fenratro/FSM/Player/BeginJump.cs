/*
 * Wind-up before a jump: on enable it raises the jump animation flag and scales the body's
 * velocity by velocityScale. After delayTime it restores the saved velocity, zeroes the jump count
 * and calls Jump on the state machine.
 */
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class BeginJump : PlayerState
    {
        [SerializeField]
        private float delayTime = 0.1f;

        private Vector3 orignalVelocity;

        [SerializeField]
        private float velocityScale = 1;

        protected override void OnEnable()
        {
            fsm.animation.Jump = true;
            orignalVelocity = fsm.target.velocity;
            velocity = fsm.target.velocity * velocityScale;
            Wait();
        }

        private async void Wait()
        {
            await AsyncTools.GetAwaiter(delayTime);
            velocity = orignalVelocity;
            fsm.jumpCount = 0;
            fsm.Jump();
        }
    }
}
