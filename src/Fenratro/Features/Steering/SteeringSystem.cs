/*
 * Entity system that runs steering for entities that have both a steerer and a position component.
 * It owns one street graph, loaded at construction, and one proximity database built from the
 * world and cell size vectors. When a steerer is added, the system gives it both and starts it
 * wandering; on removal it frees the steerer's proximity token. Each frame it updates the steerer
 * and copies its heading and position into the position component.
 */
using Artemis;
using Artemis.System;
using Artemis.Attributes;
using Artemis.Manager;
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;

namespace Fenratro.Features.Steering
{
    [ArtemisEntitySystem]
    public class SteeringSystem : EntityComponentProcessingSystem<SteererComponent, PositionComponent>
    {
        private readonly IProximityDatabase<IVehicle> pd;
        private readonly StreetGraph graph;

        public SteeringSystem()
        {
            var cellSize = new Vector3(20f, 1f, 20f);
            var worldSize = new Vector3(80, 80, 80);
            graph = StreetGraph.LoadFromFile();
            pd = new LocalityQueryProximityDatabase<IVehicle>(Vector3.zero, worldSize, cellSize);
    }

        public override void OnAdded(Entity entity)
        {
            base.OnAdded(entity);
            Logger.Log(entity.UniqueId + " added !!", Logger.LogLevel.MESSAGE, "white");

            var c = entity.GetComponent<SteererComponent>();
            c.graph = graph;
            // Each steerer gets its own token in the shared database, which is what lets steerers
            // find each other as neighbours.
            c.token = pd.AllocateToken(c);

            // New steerers start wandering from a random point on a random edge.
            c.strategy = new WalkerStrategy(c, true);
        }

        public override void OnRemoved(Entity entity)
        {
            base.OnRemoved(entity);
            Logger.Log(entity.UniqueId + " removed !!", Logger.LogLevel.MESSAGE, "white");

            var c = entity.GetComponent<SteererComponent>();
            if (c != null && c.token != null)
            {
                // The token is disposed and then nulled, so a later removal skips it.
                c.token.Dispose();
                c.token = null;
            }
        }

        public override void Process(Entity entity,
            SteererComponent comp, PositionComponent pos)
        {
            // The steerer holds the movement state; the position component is overwritten from it
            // each frame.
            comp.Update(Time.time, Time.deltaTime);
            pos.Forward = comp.Forward;
            pos.Position = comp.Position;
        }
    }
}
