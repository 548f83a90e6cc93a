/*
 * Base for steering behaviours that move a vehicle along the street graph. A strategy tracks the
 * edge it follows, the vertex it heads for, and whether that vertex is the edge's Source. Each new
 * strategy inherits these from the owner's current strategy, so switching behaviour keeps the
 * route. Subclasses supply the per-frame force and may change how the next edge is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Fenratro.Features.Steering
{
    public abstract class SteererStrategy
    {
        protected SteererComponent owner;
        /// <summary>
        /// Static, so every strategy shares one scratch list; callers clear it before each
        /// neighbour query.
        /// </summary>
        protected static List<IVehicle> neighbors = new List<IVehicle>();
        public virtual StreetEdge CurrentEdge { get; protected set; }

        public virtual StreetVertex CurrentVertex { get; protected set; }

        /// <summary>
        /// True when CurrentVertex is the edge's Source, meaning travel runs from Target to Source.
        /// </summary>
        internal bool isReverse;

        public SteererStrategy(SteererComponent steerer, bool resetPosition, bool useCurrentPosition)
        {
            owner = steerer;
            if (owner.strategy != null)
            {
                CurrentEdge = owner.strategy.CurrentEdge;
                CurrentVertex = owner.strategy.CurrentVertex;
                isReverse = owner.strategy.isReverse;
            }
            // With resetPosition set, the steerer either snaps to the edge under its current
            // position, heading for that edge's Target, or is placed at random.
            if (resetPosition)
            {
                if (useCurrentPosition)
                {
                    float result;
                    CurrentEdge = owner.graph.MapPointToEdge(owner.Position, out result);
                    CurrentVertex = CurrentEdge.Target;
                }
                else
                {
                    ResetPosition();
                }
            }
        }

        public abstract Vector3 CalculateForce(float elapsedTime);

        /// <summary>
        /// Places the steerer at a random point on a random edge with a random flat heading; the
        /// graph needs at least one edge.
        /// </summary>
        protected virtual void ResetPosition()
        {
            Vector3 forward = Random.insideUnitSphere;
            forward.y = 0f;
            owner.Forward = forward.normalized;

            var targets = owner.graph.Edges.ToArray();
            int pivot = Random.Range(0, targets.Length);
            StreetEdge target = targets[pivot];

            Vector3 position = Vector3.zero;
            if (target.IsCurve)
            {
                // Curved edges are sampled by a curve parameter between 0 and 1, and straight ones
                // by interpolating between the endpoints.
                float time = Random.Range(0f, 1f);
                position = target.CurvedPointAtTime(time);
            }
            else
            {
                position = Vector3.Lerp(target.Source.Position, target.Target.Position, Random.value);
            }

            owner.Position = position;
            CurrentEdge = target;
            CurrentVertex = target.Target;
        }

        /// <summary>
        /// Returns the endpoint of the chosen edge that lies across from v.
        /// </summary>
        protected virtual StreetVertex FindNextVertex(StreetVertex v)
        {
            var edge = FindNextEdge(v);

            if (edge.Target != v)
            { return edge.Target; }

            return edge.Source;
        }

        /// <summary>
        /// By default the pick is uniform over the edges adjacent to v.
        /// </summary>
        protected virtual StreetEdge FindNextEdge(StreetVertex v)
        {
            int degree = owner.graph.AdjacentDegree(v);
            int pivot = Random.Range(0, degree);
            return owner.graph.AdjacentEdge(v, pivot);
        }

        public virtual void Draw()
        {
        }
    }

}
