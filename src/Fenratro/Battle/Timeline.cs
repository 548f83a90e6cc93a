/*
 * Holds a pause flag, a scale, an elapsed time that only the class or subclasses set, and child
 * timelines.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Fenratro.Battle
{
    public class Timeline
    {
        public bool Pause { get; set; }
        public float Scale { get; set; }
        public float Time { get; protected set; }
        public List<Timeline> SubTimeline { get; private set; }

        public void Update(float deltaTime)
        {
        }
    }
}
