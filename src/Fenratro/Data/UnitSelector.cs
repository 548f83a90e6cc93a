/*
 * Decides which battle units a skill area hits and whether a target is within casting range, using
 * horizontal distances. The ground variants also reject a height difference above 2. Collect
 * writes hits into the caller's overlaps array from index 0 and returns how many entries are
 * valid; the single-target selectors write at most one. Subclasses change the shape: a ring, a
 * movable disc, a sector cut from the ring, and a rectangle along the aim. Air variants drop the
 * height test, and the charge and blink selectors also sample the NavMesh to choose where the
 * attacker lands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Battle;
using UnityEngine.AI;
using Newtonsoft.Json;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// Single-target selector: a unit must hold the hit point inside its radius, lie within 2
    /// height of center, and its body must overlap the ring from MinRange to Range plus extraRange.
    /// </summary>
    [Serializable]
    public class UnitSelector
    {
        [DisplayName("偏移位置")]
        public Vector3 Position { get; set; }

        [DisplayName("最小範圍 (單體技無用)")]
        public virtual float MinRange { get; set; }

        [DisplayName("範圍 (單體技用)")]
        public virtual float Range { get; set; } = 2f;

        /// <summary>
        /// Returns the first unit in list order that passes. Example: MinRange 0, Range 2, a unit
        /// of radius 0.5 at horizontal distance 2.4 passes, since 2.4 - 0.5 = 1.9 &lt;= 2.
        /// </summary>
        public virtual int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange = 0)
        {
            for (int i = 0; i < units.Count; ++i)
            {
                float horiDist = hitPoint.HorizontalDistance(units[i].Position);
                if (horiDist > units[i].Radius)//命中點不在角色半徑內
                {
                    continue;
                }
                if (Math.Abs(units[i].Position.y - center.y) > 2)//高度差大於2
                {
                    continue;
                }
                horiDist = units[i].Position.HorizontalDistance(center);
                // Both limits are widened by the unit's radius, so any part of the body touching
                // the ring counts.
                if (horiDist + units[i].Radius >= MinRange
                    && horiDist - units[i].Radius <= Range + extraRange)
                {
                    overlaps[0] = units[i];
                    return 1;
                }
            }
            return 0;
        }

        public virtual bool RangeCast(IBattleComponent from, IBattleComponent to)
        {
            // The caster's SkillRangeAdd widens the outer limit and the target's radius is
            // credited on both sides.
            return RangeCast(from.Position, from.SkillRangeAdd, to.Position, to.Radius);
        }

        /// <summary>
        /// Example: Range 2, exrta 1, radius 0.5 allows up to 3.5 horizontally; with MinRange 1 the
        /// target must be at least 0.5 away.
        /// </summary>
        public virtual bool RangeCast(Vector3 from, float exrta, Vector3 to, float radius)
        {
            float horizontal = from.HorizontalDistance(to);

            if (Math.Abs(from.y - to.y) > 2)//高度差大於2
            {
                return false;
            }
            return horizontal <= Range + exrta + radius
                && horizontal + radius >= MinRange;
        }

        /// <summary>
        /// Reads the virtual MinRange and Range, so the circle and rectangle subclasses report
        /// their own bounds here.
        /// </summary>
        public virtual (float Type1, float Type2) GetAttackRange()
        {
            return (MinRange, Range);
        }
    }

    /// <summary>
    /// Never selects any unit from Collect, while still using the air selector's height-free range
    /// check for casting.
    /// </summary>
    public class MoveSelector : UnitAirSelector
    {
        public override int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange = 0)
        {
            return 0;
        }
    }

    // 圓形選取
    public class CircleSelector : UnitSelector
    {
        [DisplayName("最小半徑")]
        public float MinRadius { get; set; }

        [DisplayName("最大半徑")]
        public float MaxRadius { get; set; }

        /// <summary>
        /// Mapping Range and MinRange to the radii makes the inherited RangeCast and GetAttackRange
        /// use the circle's bounds.
        /// </summary>
        public override float Range => MaxRadius;

        public override float MinRange => MinRadius;

        public override int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange = 0)
        {
            // The tuple is (outer, inner) despite its element names: inside receives MaxRadius
            // plus extraRange and outside receives MinRadius.
            return Collect(center, hitPoint, units, overlaps, (MaxRadius + extraRange, MinRadius));
        }

        /// <summary>
        /// Counts every unit within 2 height whose disc overlaps the ring: distance at most outer
        /// plus radius and strictly more than inner minus radius. Example: inner 1, outer 3, unit
        /// radius 0.5 is hit at distances in (0.5, 3.5].
        /// </summary>
        protected virtual int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, (float inside, float outside) range)
        {
            int count = 0;
            for (int i = 0; i < units.Count; ++i)
            {
                var extend = units[i].Radius + range.inside;
                if (Math.Abs(units[i].Position.y - center.y) > 2)//高度差大於2
                {
                    continue;
                }
                var distance = units[i].Position.HorizontalDistance(center);
                var mdefine = range.outside - units[i].Radius;
                if (distance <= extend &&
                    distance > mdefine)
                {
                    // The caller's overlaps array must be long enough to hold every matching unit.
                    overlaps[count] = units[i];
                    count++;
                }
            }
            return count;
        }
    }

    // 可移動圓形選取
    public class MovableCircleSelector : CircleSelector
    {
        /// <summary>
        /// Here MinRadius is how far the disc may move: the flat aim offset is clamped to that
        /// length and a full disc of MaxRadius plus extraRange, with inner limit 0, is collected
        /// there. Example: center at origin, hit at (5,0,0), MinRadius 2 puts the disc at x = 2.
        /// </summary>
        public override int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange = 0)
        {
            Vector3 realCenter = hitPoint - center;
            realCenter.y = 0;
            realCenter = Vector3.ClampMagnitude(realCenter, MinRadius);
            realCenter = center + realCenter;
            // The disc takes the hit point's height, so the 2-unit height test is measured from
            // there.
            realCenter.y = hitPoint.y;
            return base.Collect(realCenter, Vector3.zero, units, overlaps, (MaxRadius + extraRange, 0));
        }

        public override bool RangeCast(IBattleComponent from, IBattleComponent to)
        {
            // The target is reachable when its center lies within move distance plus disc radius;
            // radii, height and SkillRangeAdd play no part.
            return from.Position.HorizontalDistance(to.Position) <= MaxRadius + MinRadius;
        }
    }

    public class SegmentSelector : CircleSelector
    {
        [DisplayName("方向")]
        public float Direction { get; set; }
        [DisplayName("角度")]
        public float Degree { get; set; }

        /// <summary>
        /// Takes the ring hits from CircleSelector, then keeps those inside a sector of Degree
        /// degrees around the aim direction, packing the kept units at the front of overlaps.
        /// </summary>
        public override int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange)
        {
            int index = 0;
            int count = base.Collect(center, hitPoint, units, overlaps, extraRange);

            // Edge rays of length MaxRadius are the aim direction turned by half the angle each
            // way about the Y axis; Degree 90 gives rays at +45 and -45.
            Vector3 normalizedDir = (hitPoint - center).normalized * MaxRadius;
            Vector3 right = Quaternion.Euler(0, Degree * 0.5f, 0) * normalizedDir;
            Vector3 left = Quaternion.Euler(0, Degree * -0.5f, 0) * normalizedDir;

            for (int i = 0; i < count; ++i)
            {
                var unit = overlaps[i];
                // A unit between the two edge rays passes both side tests and is kept directly.
                var onRight = unit.Position.OnRightSide(center, center + left);
                var onLeft = !unit.Position.OnRightSide(center, center + right);
                if (onRight && onLeft)
                {
                    overlaps[index++] = unit;
                }
                else
                {
                    // A unit outside one edge is still kept when its distance to that edge is
                    // within its radius, so bodies straddling the boundary count.
                    if (!onRight)
                    {
                        if (unit.Position.ToEdgeDistance(center, center + left) <= unit.Radius)
                        {
                            overlaps[index++] = unit;
                        }
                    }
                    else if (!onLeft)
                    {
                        if (unit.Position.ToEdgeDistance(center, center + right) <= unit.Radius)
                        {
                            overlaps[index++] = unit;
                        }
                    }
                }
            }
            // Slots from index to count may still hold dropped units; only the returned count is
            // valid.
            return index;
        }
    }

    public class RectangleSelector : UnitSelector
    {
        [DisplayName("最小長度")]
        public float MinLength { get; set; }

        [DisplayName("最大長度")]
        public float MaxLength { get; set; }

        [DisplayName("方向")]
        public float Direction { get; set; }

        [DisplayName("寬度")]
        public float Width { get; set; }

        public override float Range => MaxLength;

        public override float MinRange => MinLength;

        /// <summary>
        /// Builds a flat rectangle along the aim from MinLength to MaxLength plus extraRange, Width
        /// wide, and collects every unit within 2 height whose disc touches it.
        /// </summary>
        public override int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange)
        {
            int overlapCount = 0;
            Vector3 normalized = (hitPoint - center).normalized;
            normalized.y = 0;
            // Example: center at origin, hit at (10,0,0), MinLength 1, MaxLength 5, Width 2 gives
            // corners (1,0,±1) and (5,0,±1).
            var backward = center + normalized * MinRange;
            var forward = center + normalized * (Range + extraRange);
            var moveVec = normalized.Right().normalized * Width * 0.5f;
            Vector3[] rectPoint = { backward + moveVec, backward - moveVec, forward - moveVec, forward + moveVec };
            // Only the two short sides are drawn, and only as debug lines in the Unity editor.
            Debug.DrawLine(rectPoint[0], rectPoint[1]);
            Debug.DrawLine(rectPoint[2], rectPoint[3]);
            for (int i = 0; i < units.Count; ++i)
            {
                if (intersect(units[i].Position, units[i].Radius, rectPoint)
                    && Math.Abs(units[i].Position.y - center.y) <= 2)//高度差小於2
                {
                    overlaps[overlapCount++] = units[i];
                }
            }

            return overlapCount;

            // A disc touches the rectangle when its center is inside or an edge lies within its
            // radius; the center is first moved to the corners' height so the test stays flat.
            bool intersect(Vector3 circleCenter, float radius, Vector3[] rectCorner)
            {
                circleCenter.y = rectCorner[0].y;
                return pointInRect(circleCenter, rectCorner) ||
                    intersectCircle(circleCenter, radius, rectCorner[0], rectCorner[1]) ||
                    intersectCircle(circleCenter, radius, rectCorner[1], rectCorner[2]) ||
                    intersectCircle(circleCenter, radius, rectCorner[2], rectCorner[3]) ||
                    intersectCircle(circleCenter, radius, rectCorner[3], rectCorner[0]);
            }

            bool intersectCircle(Vector3 circleCenter, float radius, Vector3 i, Vector3 j)
            {
                var vec = circleCenter.ToEdge(i, j) - circleCenter;
                return vec.sqrMagnitude <= radius * radius;
            }

            // Inside means the point is on the same side of all four edges, walked in corner
            // order.
            bool pointInRect(Vector3 p, Vector3[] rectCorner)
            {
                return rectCorner[0].OnRightSide(rectCorner[1], p) && rectCorner[1].OnRightSide(rectCorner[2], p) && rectCorner[2].OnRightSide(rectCorner[3], p) && rectCorner[3].OnRightSide(rectCorner[0], p);
            }
        }
    }

    public class ChargeSelector : RectangleSelector
    {
        /// <summary>
        /// Reused across calls as the out target of the NavMesh queries.
        /// </summary>
        private NavMeshHit navMeshHit;

        /// <summary>
        /// Finds where a charge of length Range toward the target ends. It samples the NavMesh
        /// within 4 of the flat endpoint, accepts that point if visibilityChecker passes, and
        /// otherwise steps along NavMesh raycasts toward the endpoint. It returns false with
        /// position zero when no point passes.
        /// </summary>
        public bool CheckChargePosition(IBattleComponent attacker, IBattleComponent target, Func<IBattleComponent, Vector3, bool> visibilityChecker, out Vector3 position, int mask = BattleController.AreaMask)
        {
            Vector3 direction = target.Position - attacker.Position;
            direction.y = 0;
            direction.Normalize();
            Vector3 destination = attacker.Position + direction * Range;
            bool flag = NavMesh.SamplePosition(destination, out navMeshHit, 4, mask);
            if (flag)
            {
                if (visibilityChecker(attacker, navMeshHit.position))
                {
                    position = navMeshHit.position;
                    return true;
                }

                Vector3 p = navMeshHit.position;
                int i = 0;
                // The loop goes on while raycasts stop short of the destination, for at most 20
                // tries, and quits once the hit point lies beyond Range horizontally.
                while (i < 20 & flag)
                {
                    i++;
                    flag = NavMesh.Raycast(p, destination, out navMeshHit, BattleController.AreaMask);
                    if (navMeshHit.position.HorizontalDistance(attacker.Position) > Range)
                    {
                        break;
                    }
                    if (visibilityChecker(attacker, navMeshHit.position))
                    {
                        position = navMeshHit.position;
                        return true;
                    }
                    // Each raycast starts from the last hit point.
                    p = navMeshHit.position;
                }
            }
            else
            {
                // Reached when no NavMesh point lies within 4 of the charge endpoint.
                Logger.LogError("衝鋒點不再 NavMesh 上 !!");
            }
            position = Vector3.zero;
            return false;
        }
    }

    [Serializable]
    public class UnitAirSelector : UnitSelector
    {
        /// <summary>
        /// Same single-target rules as the base Collect, with the height-difference test left out.
        /// </summary>
        public override int Collect(Vector3 center, Vector3 hitPoint, IList<BattleUnit> units, IBattleComponent[] overlaps, int extraRange = 0)
        {
            for (int i = 0; i < units.Count; ++i)
            {
                float horiDist = hitPoint.HorizontalDistance(units[i].Position);
                if (horiDist > units[i].Radius)//命中點不在角色半徑內
                {
                    continue;
                }
                horiDist = units[i].Position.HorizontalDistance(center);
                if (horiDist + units[i].Radius >= MinRange
                    && horiDist - units[i].Radius <= Range + extraRange)
                {
                    overlaps[0] = units[i];
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same range rule as the base, without the height limit of 2.
        /// </summary>
        public override bool RangeCast(Vector3 from, float exrta, Vector3 to, float radius)
        {
            float horizontal = from.HorizontalDistance(to);
            return horizontal <= Range + exrta + radius
                && horizontal + radius >= MinRange;
        }

        public override (float Type1, float Type2) GetAttackRange()
        {
            return (MinRange, Range);
        }
    }

    public class BlinkSelector : UnitAirSelector
    {
        /// <summary>
        /// Reused across calls as the out target of the NavMesh sample.
        /// </summary>
        private NavMeshHit hit;

        /// <summary>
        /// Looks for a NavMesh point behind the target, opposite its Forward, at both radii plus
        /// 0.1 and searching within that same distance. Example: radii 0.5 and 0.5 give 1.1 behind.
        /// On failure position is the target's own position and false is returned.
        /// </summary>
        public bool CheckBlinkPosition(IBattleComponent attacker, IBattleComponent target, out Vector3 position, int mask = BattleController.AreaMask)
        {
            float radium = target.Radius + attacker.Radius + 0.1f;
            if (NavMesh.SamplePosition(target.Position + -target.Forward * radium, out hit, radium, BattleController.AreaMask))
            {
                position = hit.position;
                return true;
            }
            position = target.Position;
            return false;
        }
    }
}
