/*
 * Walks the player to the target point in the state machine's MoveEventArgs, with the forward
 * animation set to the requested speed. OnEnable moves the target onto the surface under it.
 * FixedUpdate steps across and follows the ground height, and the state sends FINISHED within 0.1
 * units of the target.
 */
using UnityEngine;
using UnityEngine.AI;
using MoonSharp.Interpreter;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.Utility;
using Fenratro.UI;
using Fenratro.Resource;
using Fenratro.Features;

namespace Fenratro.FSM.Player
{
    public class SchedulerMove : PlayerState
    {
        [DisplayName("階梯高度")]
        public float stepHeight = 0.5f;
        [DisplayName("偵測階梯")]
        public float maxDistance = 1f;

        private Fenratro.FSM.NPC.MoveEventArgs e;

        protected override void OnEnable()
        {
            e = fsm.eventArgs as FSM.NPC.MoveEventArgs;

            fsm.animation.StopCustom();

            fsm.animation.Forward = e.Speed;

            var hit = new RaycastHit();

            // Checks from 0.5 above to 0.5 below the target, so a point set a little off a floor
            // lands on it.
            if (Physics.Linecast(this.e.Target + Vector3.up * 0.5f, this.e.Target + Vector3.down * 0.5f, out hit))
            {
                this.e.Target = hit.point;
            }
        }

        protected override void OnDisable()
        {
            fsm.animation.Forward = 0;
            // Runs on every disable, including one that interrupts the walk.
            this.e.OnComplete?.Invoke();
        }

        void FixedUpdate()
        {
            var dir = e.Target - fsm.Player.transform.position;
            dir.y = 0;
            // 0.01 is the squared horizontal distance, which is 0.1 units.
            if (dir.sqrMagnitude <= 0.01f)
            {
                SendEvent("FINISHED");
                return;
            }

            var position = fsm.target.position;
            dir = dir.normalized * e.Speed * Time.deltaTime;
            fsm.target.transform.forward = dir.normalized;

            var delta = Vector3.zero;
            var ray = new Ray(position + Vector3.up * maxDistance, Vector3.down);
            if (Physics.SphereCast(ray, stepHeight, out var hit, maxDistance * 2, fsm.groundMask))
            {
                // This is the bottom of the sphere where it touched. With maxDistance 1,
                // stepHeight 0.5, position y 0 and ground at y 0.2, the origin is at y 1 and
                // hit.distance is 0.3, which gives y 0.2, so the player rises 0.2.
                delta = ray.origin + Vector3.down * (hit.distance + stepHeight);
                delta -= position;
            }
            var target = position + dir + Vector3.up * delta.y;
            fsm.target.MovePosition(target);
        }
    }
}
