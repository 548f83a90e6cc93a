/*
 * Payload for NPC move requests: the target point, a speed that defaults to 1, and a callback that
 * the receiving move state invokes.
 */
using System;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class MoveEventArgs : EventArgs
    {
        public Vector3 Target { get; set; }
        public float Speed { get; set; } = 1;
        public Action OnComplete { get; set; }
    }
}
