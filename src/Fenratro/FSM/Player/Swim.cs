/*
 * Drives swimming. Entering fades the foot-grounding IK weight out while the player glides forward
 * along velocityCurve; exiting fades it back in and then sends FINISHED. isLock blocks movement
 * input and the water check while either fade runs, and FixedUpdate starts the exit once
 * fsm.CheckSwim fails.
 */
using Fenratro.FSM.NPC;
using RootMotion.FinalIK;
using UnityEngine;
using DG.Tweening;

namespace Fenratro.FSM.Player
{
    public class Swim : PlayerState
    {
        [SerializeField]
        private AnimationCurve velocityCurve;
        [SerializeField]
        private float tweenTime = 0.5f;
        [SerializeField]
        private float velocityTweenTime = 0.1f;
        [SerializeField]
        private float swimTweenSpeed = 1f;

        // 鎖定移動，允許動畫
        private bool isLock = false;

        protected override void OnEnable()
        {
            // Runs synchronously up to its first await, so isLock and the swim animation are set
            // before base.OnEnable.
            AsyncOnEnable();
            base.OnEnable();
        }

        private async void AsyncOnEnable()
        {
            isLock = true;
            fsm.animation.Swim = true;
            DOTween.To(() => fsm.groundIK.weight, OnTween, 0, tweenTime);
            await tweenTime;
            // Clears the glide set during the tween so the player stays still until moved.
            velocity = Vector3.zero;
            isLock = false;
        }

        private async void AsyncOnDisable()
        {
            // Set synchronously, so FixedUpdate cannot start a second exit while this one runs.
            isLock = true;
            fsm.animation.Swim = false;
            DOTween.To(() => fsm.groundIK.weight, OnDisableTween, 1, tweenTime);
            await tweenTime;
            isLock = false;
            // 切換到走路
            SendEvent("FINISHED");
        }

        private void OnTween(float value)
        {
            fsm.groundIK.weight = value;
            // As the weight falls from 1 to 0, the curve is sampled from 0 to 1 and scaled by
            // swimTweenSpeed; the exit tween samples it back from 1 to 0 without that scale.
            velocity = fsm.target.transform.forward * swimTweenSpeed * velocityCurve.Evaluate(1 - value);
        }

        private void OnDisableTween(float value)
        {
            fsm.groundIK.weight = value;
            velocity = fsm.target.transform.forward * velocityCurve.Evaluate(1 - value);
        }

        void FixedUpdate()
        {
            if (isLock)
                return;

            if (!fsm.CheckSwim())
            {
                AsyncOnDisable();
            }
        }

        internal override void OnMove(Vector2 diretion)
        {
            if (isLock)
                return;

            if (diretion == Vector2.zero)
                return;

            // Zero input returns above, so the player keeps facing its last direction once input
            // stops.
            velocity = fsm.GetForwardVector(diretion) * fsm.currentMoveSpeed;
            fsm.Rotate(velocity);
            fsm.target.transform.forward = velocity;
        }
    }
}
