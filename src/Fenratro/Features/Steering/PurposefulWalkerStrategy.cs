/*
 * Walks a steerer along the street graph to a given point and raises Finished when it arrives. The
 * constructor maps the target onto an edge and plans a shortest path of edges to that edge's
 * closer endpoint, then appends the target edge itself. FindNextEdge hands these edges to the base
 * walker one at a time. Once one edge or fewer is left and the steerer is within the current edge
 * radius of the goal, it switches to a direct mode: a one-edge hop from its own position to the
 * goal, with braking. When the path runs out, CurrentEdge becomes null, and CalculateForce treats
 * that as arrival.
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
    public class PurposefulWalkerStrategy : WalkerStrategy
    {
        /// <summary>
        /// Invoked once on arrival and then cleared, so each registered handler runs at most once.
        /// </summary>
        public event Action Finished;
        public StreetVertex Target { get; protected set; }
        /// <summary>
        /// Edges still to travel, consumed from the front.
        /// </summary>
        List<StreetEdge> path;
        /// <summary>
        /// isTarget marks that the direct hop to the goal has been set up; boss marks that steering
        /// is in direct mode.
        /// </summary>
        bool isTarget = false;
        bool boss = false;

        public PurposefulWalkerStrategy(SteererComponent steerer,
            Vector3 target, bool resetPosition = false)
            : base(steerer, resetPosition, false)
        {
            // Carries over the previous strategy's edge, vertex and direction, so the walk starts
            // from where the steerer already is.
            if (owner.strategy != null)
            {
                CurrentEdge = owner.strategy.CurrentEdge;
                CurrentVertex = owner.strategy.CurrentVertex;
                this.isReverse = owner.strategy.isReverse;
            }

            isTarget = false;

            if (resetPosition)
            {
                ResetPosition();
            }

            float mapScore = float.MinValue;
            // mapScore is filled by MapPointToEdge; a positive score snaps the target to the
            // nearer endpoint of its edge.
            StreetEdge targetEdge = owner.graph.MapPointToEdge(target, out mapScore);

            Logger.Log($"目標點 {target}邊  {targetEdge}", Logger.LogLevel.MESSAGE, "white");

            // Picks the endpoint that is closer along the edge. For example, with Length 10 and d1
            // 3, d2 is 7, so Source is chosen; ties go to Target.
            float d1 = targetEdge.ToEdgeDistance(target);
            float d2 = targetEdge.Length - d1;
            StreetVertex nearV = d1 < d2 ? targetEdge.Source : targetEdge.Target;
            if (mapScore > 0)
            {
                target = nearV.Position;
            }

            // The final goal is a temporary vertex outside the graph, with radius 0.6.
            StreetVertex targetV = new StreetVertex(target, eAreaType.None)
            {
                Radius = 0.6f
            };

            // The shortest path ends at nearV, and targetEdge is appended so the last leg runs
            // along the edge the target was mapped to.
            path = owner.graph.ShortestPath(CurrentVertex, nearV).ToList();
            path.Add(targetEdge);

            Target = targetV;
        }

        /// <summary>
        /// Unlike the base reset, which picks a random edge, this keeps the steerer where it is. It
        /// maps the current position to an edge, heads for that edge's nearer endpoint and, when
        /// the map score is positive, moves the steerer onto the edge.
        /// </summary>
        protected override void ResetPosition()
        {
            Vector3 forward = Random.insideUnitSphere;
            forward.y = 0f;
            owner.Forward = forward.normalized;

            float mapScore = float.MinValue;
            StreetEdge targetEdge = owner.graph.MapPointToEdge(owner.Position, out mapScore);
            CurrentEdge = targetEdge;

            float sSqrDistance = (CurrentEdge.Source.Position - owner.Position).sqrMagnitude;
            float tSqrDistance = (CurrentEdge.Target.Position - owner.Position).sqrMagnitude;

            // isReverse is false when heading to Target and true when heading to Source; equal
            // distances pick Source.
            if (sSqrDistance > tSqrDistance)
            {
                CurrentVertex = CurrentEdge.Target;
                isReverse = false;
            }
            else
            {
                CurrentVertex = CurrentEdge.Source;
                isReverse = true;
            }

            if (mapScore > 0)
            {
                int index = 0;
                // index is a required ref argument; its value afterwards is not used.
                owner.Position = targetEdge.ToEdgePoint(owner.Position, ref index);
            }
        }

        protected override StreetEdge FindNextEdge(StreetVertex v)
        {
            // An empty path yields null, which ends the walk.
            if (path.Count == 0)
                return null;

            StreetEdge cur = path[0];
            path.RemoveAt(0);

            Logger.Log("Select " + cur, Logger.LogLevel.MESSAGE, "white");
            return cur;
        }

        protected override Vector3 ExtraDir(Vector3 pos, float elapsedTime)
        {
            // Goal handling applies only on the last edge, or after the path has been cleared.
            if (path.Count > 1)
                return Vector3.zero;

            Vector3 targetDir = Target.Position - pos;
            // The current edge's radius serves as the arrival zone around the goal.
            if (targetDir.sqrMagnitude < CurrentEdge.Radius * CurrentEdge.Radius)
            {
                if (!isTarget)
                {
                    isTarget = true;
                    // Clearing the path makes the next FindNextEdge return null, which ends the
                    // walk.
                    path.Clear();
                    StreetVertex cv = new StreetVertex(owner.Position, eAreaType.None)
                    {
                        Radius = 0.5f,
                    };
                    // A one-edge hop from the current position to the goal, with radius 1.
                    CurrentEdge = new StreetEdge(cv, Target);
                    CurrentEdge.Radius = 1;
                    CurrentVertex = Target;
                    boss = true;
                }
                // Inside the zone, braking is applied every frame while the returned direction
                // pulls toward the goal.
                owner.ApplyBrakingForce(1.5f, elapsedTime);
                return targetDir;
            }
            // Outside the zone, direct mode keeps pulling toward the goal; before direct mode
            // starts, there is no extra term.
            return boss ? targetDir : Vector3.zero;
        }

        public override Vector3 CalculateForce(float elapsedTime)
        {
            // A null edge means arrival: handlers are invoked and then detached, and speed is
            // zeroed so the steerer stops.
            if (CurrentEdge == null)
            {
                Logger.Log("到達點", Logger.LogLevel.MESSAGE, "white");
                boss = false;
                Finished?.Invoke();
                Finished = null;
                owner.Speed = 0;
                return Vector3.zero;
            }

            if (boss)
            {
                Vector3 dist = CurrentVertex.Position - owner.Position;
                // Within about 0.07 of the goal (squared distance 0.005), the next edge is
                // requested; the cleared path makes it null.
                if (dist.sqrMagnitude < 0.005f)
                {
                    CurrentEdge = FindNextEdge(CurrentVertex);
                    if (CurrentEdge == null)
                    { return Vector3.zero; }
                }

                Vector3 futurePose = owner.PredictFuturePosition(1.5f);
                // In direct mode the force is the current heading plus the goal direction, with no
                // edge-following or neighbour terms.
                dist = owner.Forward + ExtraDir(futurePose, elapsedTime);
                return dist;
            }
            else
            {
                return base.CalculateForce(elapsedTime);
            }
        }

        public override void Draw()
        {
            base.Draw();
            Gizmos.color = Color.red;
            if (CurrentEdge != null)
            {
                Gizmos.DrawWireSphere(Target.Position, CurrentEdge.Radius);
                CurrentEdge.Draw();
            }


            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(CurrentVertex.Position, CurrentVertex.Radius * 0.5f);
            Gizmos.DrawLine(owner.Position, CurrentVertex.Position);

            Gizmos.color = Color.black;
        }
    }
}
