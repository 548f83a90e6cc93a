/*
 * Braking state: on enable it captures the body's velocity and raises the run-stop animation flag.
 * Each physics step eases velocity from that captured vector toward zero along slowDownCurve, and
 * after brakesTime it sends FINISHED.
 */
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class Brakes : PlayerState
    {
        [SerializeField]
        private AnimationCurve slowDownCurve;
        
        [SerializeField]
        private float brakesTime = 1;

        private Vector3 initialVector;

        private float startTime;

        protected override void OnEnable()
        {
            base.OnEnable();
            
            velocity = fsm.target.velocity;
            initialVector = fsm.target.velocity;

            startTime = Time.time;
            fsm.animation.RunStop = true;
            Wait();
        }

        private async void Wait()
        {
            await AsyncTools.GetAwaiter(brakesTime);
            fsm.SendEvent("FINISHED");
        }

        /// <summary>
        /// This empty override replaces the base steering, so stick input cannot change velocity
        /// while braking.
        /// </summary>
        internal override void OnMove(Vector2 diretion)
        {

        }

        private void FixedUpdate()
        {
            // Elapsed seconds, clamped to 0..1, form the curve input. With a linear 0-to-1 curve,
            // velocity is half the initial vector at 0.5 s and zero from 1 s on.
            var t = Mathf.Clamp(Time.time - startTime, 0, 1);
            t = slowDownCurve.Evaluate(t);
            velocity = Vector3.Lerp(initialVector, Vector3.zero, t);
        }
    }
}
