/*
 * Standing state for the player. On enable it applies idle friction, stops any custom animation
 * and, if enabled, starts a coroutine that plays a random idle clip every minPeriodTime to
 * maxPeriodTime seconds; on disable that coroutine is stopped. Each physics step sends FALL off
 * flat ground and MOVE under auto-run, while easing Turn to zero. Stick input above 0.1 sends
 * MOVE, and keys send JUMP, trigger a fast save or open a main UI tab.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.UI;
using System.Collections;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    public class Idle : PlayerState
    {
        [SerializeField]
        private bool useRandomIdleAnimation;

        [SerializeField]
        private float minPeriodTime = 30;

        [SerializeField]
        private float maxPeriodTime = 60;

        [SerializeField]
        private AnimationClip[] idleAnimationClip;

        /// <summary>
        /// This holds the running random-idle coroutine, or null when none runs. The null check in
        /// OnEnable keeps a second one from starting.
        /// </summary>
        private Coroutine coroutine;

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.collider.material = fsm?.idleFriction;
            fsm.animation?.StopCustom();

            if (coroutine == null && useRandomIdleAnimation && idleAnimationClip != null)
            {
                coroutine = StartCoroutine(RandomAnimation());
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = null;
        }

        private void FixedUpdate()
        {
            // Leaving the ground and standing on a slope both hand off to FALL, so Idle only holds
            // on flat ground.
            if (!fsm.isGrounded || fsm.isSlope)
            {
                SendEvent("FALL");
            }
            if (fsm.isAutoRun)
            {
                SendEvent("MOVE");
            }

            // LerpAngle eases Turn toward 0 by rotateSpeed times the step. With rotateSpeed 20 and
            // a 0.02 s step, it removes 40% of the remaining angle per step.
            fsm.animation.Turn = Mathf.LerpAngle(fsm.animation.Turn, 0, Time.fixedDeltaTime * fsm.rotateSpeed);
        }

        private IEnumerator RandomAnimation()
        {
            // enabled is checked again after the wait, so no clip is requested for a state that
            // was disabled during it.
            while (enabled)
            {
                yield return new WaitForSeconds(Random.Range(minPeriodTime, maxPeriodTime));
                if(!enabled)
                {
                    break;
                }
                if (useRandomIdleAnimation)
                {
                    var comp = Game.EntityManager.GetPlayerEntity()
                        ?.GetComponent<PlayerAnimationComponent>();
                    // Integer Random.Range excludes its upper bound, so randomIndex covers every
                    // clip from 0 to Length-1.
                    var randomIndex = Random.Range(0, idleAnimationClip.Length);
                    comp["RandomIdle"] = idleAnimationClip[randomIndex];
                    comp.RandomIdle = true;
                }

            }
        }

        internal override void OnMove(Vector2 diretion)
        {
            // The 0.1 dead zone keeps small stick drift from leaving Idle.
            if(diretion.magnitude > 0.1f)
            {
                SendEvent("MOVE");
            }
        }

        internal override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Jump)
            {
                SendEvent("JUMP");
            }
            else if (e.Key == Key.LB)
            {
                var comp = Game.UI.Get<UITargetEntity>();
                if (comp != null)
                {
                }
            }
            else if (e.Key == Key.RB)
            {
                var comp = Game.UI.Get<UITargetEntity>();
                if (comp != null)
                {
                }
            }
            else if(e.Key == Key.SaveGame)
            {
                Game.AutoSave(SaveType.Fast);
            }
            else
            {
                // index stays -1 for keys with no tab, which skips opening the UI below. Paired
                // keys, such as Skill and DpadUp, map to the same tab.
                int index = -1;
                switch (e.Key)
                {
                    case Key.Main:
                    case Key.Team:
                        index = (int)UITab.Team;
                        break;
                    case Key.Skill:
                    case Key.DpadUp:
                        index = (int)UITab.Skill;
                        break;
                    case Key.Talent:
                    case Key.DpadDown:
                        index = (int)UITab.Talent;
                        break;
                    case Key.Map:
                    case Key.DpadLeft:
                        index = (int)UITab.QuestMap;
                        break;
                    case Key.Alchemy:
                    case Key.DpadRight:
                        index = (int)UITab.Alchemy;
                        break;
                    case Key.Achievement:
                        index = (int)UITab.Achievement;
                        break;
                    case Key.MouseRight:
                    case Key.MouseLeft:
                    case Key.MouseMiddle:
                    case Key.ShowHerb:
                    case Key.Steal:
                    default:
                        break;
                }
                if(index > -1)
                {
                    var main = Game.UI.Open<UIMain>();
                    main.OpenUIForm(index);
                    Game.UnloadInternal();
                }
            }
        }
    }
}
