/*
 * Loads the navigation mesh tile at the entity's position when the culling distance crosses inward
 * past the enter distance, and unloads it when the distance crosses outward past the leave
 * distance.
 */
using Artemis;
using Fenratro.Map;

namespace Fenratro.Features
{
    public class NavMeshComponent : CullingEventComponent
    {
        private PositionComponent pos;
        private NavMeshManager linkManager;

        public NavMeshComponent(NavMeshManager linkManager, float enterLevel, float leaveLevel) : base(enterLevel, leaveLevel)
        {
            this.linkManager = linkManager;
        }

        public override void OnEnabled(Entity e)
        {
            // Cached before subscribing, because both callbacks read pos.Position.
            pos = e.GetComponent<PositionComponent>();
            base.OnEnabled(e);
        }

        protected override void OnCullingEnter()
        {
            linkManager.LoadTile(pos.Position);
        }

        protected override void OnCullingLeave()
        {
            linkManager.UnloadTile(pos.Position);
        }
    } // class
} // namespace
