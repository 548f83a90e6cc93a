/*
 * Base class for the player's states run by PlayerStateMachine. It holds the velocity field that
 * the states write, and input handlers are virtual, mostly empty, for subclasses to override.
 */
using BehaviourMachine;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using RootMotion.FinalIK;
using System.Diagnostics;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Fenratro.FSM.Player
{
    public abstract class PlayerState : GameState<PlayerStateMachine>
    {
        internal Vector3 velocity;

        /// <summary>
        /// This is the vertical distance above the closest ground hit, or 10 when there are no
        /// ground hits. For example, 0.3 above the hit point gives 0.3, whatever the horizontal
        /// offset.
        /// </summary>
        internal virtual float AirHeight
        {
            get
            {
                if (fsm.groundHitCount == 0)
                {
                    return 10;
                }
                else
                {
                    return Vector3.Project(fsm.target.position - fsm.ClosetHit.point, Vector3.up).magnitude;
                }
            }
        }

        internal virtual void OnMouseControl(bool isControl)
        {

        }

        /// <summary>
        /// Default steering sets velocity from the forward vector and only rotates when that vector
        /// is non-zero.
        /// </summary>
        internal virtual void OnMove(Vector2 diretion)
        {
            var forward = fsm.GetForwardVector(diretion);
            velocity = forward * fsm.currentMoveSpeed;
            if (forward != Vector3.zero)
            {
                fsm.Rotate(forward);
            }
        }

        internal virtual void OnRightStickMove(Vector2 direction)
        {

        }

        internal virtual void OnKeyUp(InputEventArgs e)
        {
        }

        internal virtual void OnKeyDown(InputEventArgs e)
        {
        }

        internal virtual void OnKeyHeld(InputEventArgs e)
        {
        }
    }
}
