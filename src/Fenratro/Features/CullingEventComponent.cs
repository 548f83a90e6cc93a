/*
 * Turns distance changes reported by an entity's CullingComponent into one-shot enter and leave
 * callbacks for subclasses. OnEnabled finds the CullingComponent and subscribes both threshold
 * checks to its events, OnDisabled removes them, and subclasses supply OnCullingEnter and
 * OnCullingLeave.
 */
using Artemis;
using Artemis.Interface;

namespace Fenratro.Features
{
    public abstract class CullingEventComponent : IGameComponent, IComponent
    {
        public readonly float EnterDistance;
        public readonly float LeaveDistance;

        private CullingComponent culling;

        public CullingEventComponent(float enter, float leave)
        {
            EnterDistance = enter;
            LeaveDistance = leave;
        }

        public virtual void OnEnabled(Entity e)
        {
            // If the entity has no CullingComponent, nothing is subscribed and neither callback
            // ever fires.
            culling = e.GetComponent<CullingComponent>();
            if (culling != null)
            {
                culling.OnCullingLevelIncrease += OnCullingLevelIncrease;
                culling.OnCullingLevelDecrease += OnCullingLevelDecrease;
            }
        }

        public virtual void OnDisabled(Entity e)
        {
            if (culling != null)
            {
                culling.OnCullingLevelIncrease -= OnCullingLevelIncrease;
                culling.OnCullingLevelDecrease -= OnCullingLevelDecrease;
            }
        }

        protected abstract void OnCullingEnter();

        protected abstract void OnCullingLeave();

        internal void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            // Fires only when the distance crosses EnterDistance inward: with EnterDistance 50,
            // going from 60 to 40 fires, but going from 40 to 30 does not.
            if (prevDistance > EnterDistance && EnterDistance >= currDistance)
            {
                OnCullingEnter();
            }
        }

        internal void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            // Fires only when the distance crosses LeaveDistance outward, and landing exactly on
            // LeaveDistance does not count.
            if (prevDistance <= LeaveDistance && LeaveDistance < currDistance)
            {
                OnCullingLeave();
            }
        }
    } // class
} // namespace
