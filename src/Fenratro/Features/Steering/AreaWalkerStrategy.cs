/*
 * A wandering walker that, at each vertex, prefers edges touching an area of the configured type.
 * When no adjacent edge qualifies it falls back to any adjacent edge; all other movement comes
 * from the base walker.
 */
using System.Linq;
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Fenratro.Features.Steering
{
    public class AreaWalkerStrategy : WalkerStrategy
    {
        public eAreaType AreaType { get; set; }

        public AreaWalkerStrategy(SteererComponent steerer, eAreaType type, bool resetPosition = false)
            : base(steerer, resetPosition, false)
        {
            AreaType = type;
        }

        protected override StreetEdge FindNextEdge(StreetVertex v)
        {
            // An edge qualifies when either endpoint's AreaType has every bit of the configured
            // AreaType set, which is what HasFlag tests.
            StreetEdge[] edges = owner.graph
                .AdjacentEdges(v)
                .Where(x => (x.Source.AreaType.HasFlag(AreaType) || x.Target.AreaType.HasFlag(AreaType)))
                .ToArray();

            if (edges.Length != 0) {
                // The pick is uniform among the qualifying edges.
                int index = Random.Range(0, edges.Length);
                return edges[index];
            }

            // Fallback: a uniform random pick among all adjacent edges, as in the base class.
            int degree = owner.graph.AdjacentDegree(v);
            int pivot = Random.Range(0, degree);
            return owner.graph.AdjacentEdge(v, pivot);
        }

        public override void Draw()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(owner.Position, owner.Radius);
            Gizmos.DrawLine(owner.Position, owner.Position + owner.Forward);
            // Marks the vertex being walked toward, drawn at half its radius.
            Gizmos.DrawWireSphere(CurrentVertex.Position, CurrentVertex.Radius * 0.5f);
        }
    }
}
