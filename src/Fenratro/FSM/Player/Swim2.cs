/*
 * Player swimming state. On enable it sets the animation's Swim flag and fades the ground IK
 * weight to 0 over tweenTime, and on disable it clears the flag and fades the weight back to 1.
 * Movement reuses the base velocity scaled by swimSlowFactor. Each physics step sends FINISHED
 * once CheckSwim fails.
 */
using Fenratro.FSM.Player;
using Tweening = DG.Tweening;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class Swim2 : PlayerState
    {
        [SerializeField]
        private float tweenTime = 0.5f;
        [DisplayName("游泳速度因數")]
        [SerializeField]
        private float swimSlowFactor = 0.5f;

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.animation.Swim = true;
            // The tween starts from the current weight, so a fade cut short by leaving the state
            // reverses from wherever it had reached.
            Tweening.DOTween.To(() => fsm.groundIK.weight, n => fsm.groundIK.weight = n, 0, tweenTime);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            fsm.animation.Swim = false;
            Tweening.DOTween.To(() => fsm.groundIK.weight, n => fsm.groundIK.weight = n, 1, tweenTime);
        }

        internal override void OnMove(Vector2 diretion)
        {
            base.OnMove(diretion);
            // Example: a base velocity of 4 with a factor of 0.5 becomes 2 while swimming.
            velocity *= swimSlowFactor;
        }

        private void FixedUpdate()
        {
            if (!fsm.CheckSwim())
            {
                SendEvent("FINISHED");
            }
        }
    }
}
