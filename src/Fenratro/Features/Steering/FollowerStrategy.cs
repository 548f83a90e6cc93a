/*
 * Steering that chases another steerer. It seeks the target's position, pulls back toward the edge
 * the target is on when drifting too far from it, and pushes away from close neighbours. It keeps
 * no edge of its own: CurrentEdge reads through to the target's strategy, so Target must be set
 * before any force is computed.
 */
using System;
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;

namespace Fenratro.Features.Steering
{
    public class FollowerStrategy : SteererStrategy
    {
        public SteererComponent Target { get; set; }

        public override StreetEdge CurrentEdge
        {
            get => Target.strategy.CurrentEdge;
            // Setting is rejected because the edge belongs to the target.
            protected set => throw new NotSupportedException();
        }


        public FollowerStrategy(SteererComponent steerer, bool resetPosition = false)
            : base(steerer, resetPosition, false) { }

        public override Vector3 CalculateForce(float elapsedTime)
        {
            var force = owner.SteerForSeek(Target.Position);
            var futurePose = owner.PredictFuturePosition(1.5f);
            // v is the offset from the predicted position, 1.5 ahead, to the nearest point on the
            // target's edge. It is added only when it is longer than the edge radius minus this
            // steerer's radius.
            var v = owner.graph.PointToEdge(futurePose, Target.strategy.CurrentEdge) - futurePose;

            if (v.sqrMagnitude > Mathf.Pow(Target.strategy.CurrentEdge.Radius - owner.Radius, 2))
            {
                force += v;
            }


            // The neighbour search radius is three times MaxSpeed, which is 6 with the default
            // MaxSpeed of 2.
            float radius = 1.5f * owner.MaxSpeed * 2;
            neighbors.Clear();
            owner.token.FindNeighbors(owner.Position, radius, ref neighbors);

            if (neighbors.Count > 0)
            {
                Vector3 avoid = owner.SteerToAvoidNeighbors(1.5f, neighbors);

                if (avoid != Vector3.zero)
                {
                    // Avoidance is weighted ten times against the seek and edge terms.
                    force += avoid * 10;
                }
            }

            return force;
        }

        public override void Draw()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(owner.Position, owner.Radius);
            Gizmos.DrawLine(owner.Position, owner.Position + owner.Forward);
            Gizmos.DrawLine(owner.Position, Target.Position);
        }
    }
}
