/*
 * Default roaming behaviour along the street graph. When the steerer gets inside the radius of the
 * vertex it heads for, it picks the next edge and targets that edge's far endpoint. Every frame it
 * sums into one force: the current heading, the edge normal, a pull back onto the edge, any
 * subclass extra, neighbour avoidance, cohesion, alignment and wander.
 */
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Fenratro.Features.Steering
{
    public class WalkerStrategy : SteererStrategy
    {
        public WalkerStrategy(SteererComponent steerer,
            bool resetPosition = false, bool useCurrentPosition = false) 
            : base(steerer, resetPosition, useCurrentPosition) { }

        public override Vector3 CalculateForce(float elapsedTime)
        {
            var dist = CurrentVertex.Position - owner.Position;
            // Arrival compares the squared distance with the squared vertex radius.
            if (dist.sqrMagnitude < Mathf.Pow(CurrentVertex.Radius, 2))
            {
                CurrentEdge = FindNextEdge(CurrentVertex);
                // A null next edge, which a finished path returns, yields no force this frame.
                if (CurrentEdge == null)
                { return Vector3.zero; }

                if (CurrentVertex == CurrentEdge.Source)
                {
                    CurrentVertex = CurrentEdge.Target;
                    isReverse = false;
                }
                else
                {
                    CurrentVertex = CurrentEdge.Source;
                    isReverse = true;
                }
            }

            Vector3 force = owner.Forward;

            // The normal is flipped when travelling from Target to Source.
            Vector3 normal = isReverse 
                           ? -CurrentEdge.Normal(owner.Position) 
                           : CurrentEdge.Normal(owner.Position);

            force += normal.normalized;

            var futurePose = owner.PredictFuturePosition(1.5f);
            var v = owner.graph.PointToEdge(futurePose, CurrentEdge) - futurePose;
            // The pull applies only once the predicted position strays further than the edge
            // radius minus the steerer's radius; for example, edge radius 2 and steerer radius 0.5
            // allow 1.5.
            if (v.sqrMagnitude > Mathf.Pow(CurrentEdge.Radius - owner.Radius, 2))
            {
                force += v;
            }

            var extra = ExtraDir(futurePose, elapsedTime);
            force += extra;

            // The search radius is three times MaxSpeed.
            float radius = 1.5f * owner.MaxSpeed * 2;
            neighbors.Clear();
            owner.token.FindNeighbors(owner.Position, radius, ref neighbors);

            if (neighbors.Count > 0)
            {
                Vector3 avoid = owner.SteerToAvoidNeighbors(1.5f, neighbors);

                if (avoid != Vector3.zero)
                {
                    force += avoid * 10;
                }
            }

            // Cohesion and alignment are added unweighted and use the neighbours found above.
            force += owner.SteerForCohesion(3f, 30f, neighbors);
            force += owner.SteerForAlignment(3f, 30f, neighbors);

            force += owner.SteerForWander(elapsedTime);

            return force;
        }

        /// <summary>
        /// Hook for subclasses to add a term based on the predicted position; it is zero here.
        /// </summary>
        protected virtual Vector3 ExtraDir(Vector3 pos, float elapsedTime)
        {
            return Vector3.zero;
        }

        public override void Draw()
        {
            base.Draw();
        }
    }
}
