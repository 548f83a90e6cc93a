/*
 * Drives non-player units in battle: each turn Evaluate picks a target, attacks from where the
 * unit stands if a skill reaches it, and otherwise searches the ground around the target for a
 * reachable spot to move to. Candidate spots come from GetPositionInfo, which samples a grid from
 * RectPointGenerator and keeps points that lie on the NavMesh, can see the target and are within
 * the unit's move range. Results are published through DecisionSkill and DecisionPosition
 * alongside the returned Decision. Current must be set before Evaluate or the other queries,
 * because they all read _current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.AI;

using Fenratro.Data;
using Fenratro.Utility;



using Logger = Fenratro.Logger;

namespace Fenratro.Battle
{
    /// <summary>
    /// One candidate standing point, with the AP left after walking there, the distance to the
    /// target's edge, the skill usable from there, and the walk cost plus skill cost.
    /// </summary>
    public class PointInfo
    {
        public Vector3 position;
        public int remainAP;
        public float distanceToEnemy;
        public ISkillNode skill;
        /// <summary>
        /// Walk cost plus the chosen skill's AP cost, or just the walk cost when no skill fits;
        /// Evaluate ranks points by this.
        /// </summary>
        public float totalCostAP;
    }

    /// <summary>
    /// 非玩家 AI
    /// </summary>
    public class EnemyAI : IBattleAI
    {
        #region Field

        private const float sleepTime = .5f;
        /// <summary>
        /// Counts attacks decided for the current unit; reset whenever Current changes to a
        /// different unit.
        /// </summary>
        private int attackCount;
        private BattleController controller;
        /// <summary>
        /// Scratch fields reused by every NavMesh and physics query, so each call overwrites the
        /// previous result.
        /// </summary>
        private NavMeshPath path = new NavMeshPath();
        private BattleUnit _current;
        private RectPointGenerator pointGenerator;
        private NavMeshHit navMeshHit;
        private RaycastHit raycastHit;

        public ISkillNode DecisionSkill { get; private set; }
        public Vector3 DecisionPosition { get; private set; }
        public BattleUnit Current
        {
            get { return _current; }
            set
            {
                // Assigning the same unit again keeps attackCount; only a new unit resets it.
                if (value == _current) { return; }
                attackCount = 0;
                _current = value;
            }
        }

        #endregion

        #region Constructor

        public EnemyAI(BattleController controller)
        {
            this.controller = controller;
            pointGenerator = new RectPointGenerator();
        }
        #endregion

        #region Methods

        /// <summary>
        /// 取得所有技能攻擊距離 (Min, Max)
        /// </summary>
        /// <returns></returns>
        public (float, float) GetAttackRange()
        {
            // Starts inverted so the first skill with a selector sets both ends, e.g. selector
            // ranges (1,3) and (0,5) give (0,5); with no selectors the inverted pair is returned
            // unchanged.
            var result = (float.MaxValue, float.MinValue);
            for (int i = 0; i < _current.Skills.Count; i++)
            {
                if (_current.Skills[i].Selector != null)
                {
                    var range = _current.Skills[i].Selector.GetAttackRange();
                    if (range.Item1 < result.Item1) { result.Item1 = range.Item1; }
                    if (range.Item2 > result.Item2) { result.Item2 = range.Item2; }
                }
            }
            return result;
        }

        /// <summary>
        /// 根據場上情況判斷 AI 的狀態
        /// </summary>
        /// <param name="enemys">敵人</param>
        /// <param name="allys">隊友</param>
        /// <returns>AI 狀態</returns>
        public AIStatus GetStatus(IEnumerable<IBattleComponent> enemys, IEnumerable<IBattleComponent> allys)
        {
            return AIStatus.Attack;
        }

        /// <summary>
        /// 決定要進行什麼動作
        /// </summary>
        /// <returns>RestDecision when target not found</returns>
        public Decision Evaluate()
        {
            var skills = GetAttackSkills();
            var sr = GetAttackRange();
            // Widens only the upper bound by the unit's bonus range.
            sr.Item2 += _current.SkillRangeAdd;
            var target = GetTarget(sr);
            if (target == null) { return Decision.Rest; }
            if (!skills.HasData())
            {
                Logger.Log("skills is null or count == 0 !!");
                return Decision.Rest;
            }
            // The skill with the smallest minimum range sets the inner edge of the ring searched
            // for standing points; skills without a selector rank last via float.MaxValue.
            var borderSkill = skills.MinBy(s =>
            {
                if (s.Selector == null)
                {
                    Logger.Log($"{s.Id} ({s.Name}) Selector is null !!");
                    return float.MaxValue;
                }
                return s.Selector.MinRange;
            });
            if (skills.Count == 0)
            {
                var move = GetPositionInfo((borderSkill.Selector.MinRange, borderSkill.Range), target);
                if (move.Count == 0) { DecisionPosition = target.Position; return Decision.Move; }
                var info = move.MinBy(x => x.distanceToEnemy);
                DecisionPosition = info.position;
                if (move is IDisposable disposable) { disposable.Dispose(); }
                // Already within 2 units of the target's edge, so the unit stays put instead of
                // moving.
                if (info.distanceToEnemy <= 2) { return Decision.Rest; }
                return Decision.Move;
            }
            var horDist = _current.Position.HorizontalDistance(target.Position);
            // The first skill that has a selector, falling back to the first skill, sets the outer
            // search radius and the distance filter below.
            var rangeSkill = skills.FirstOrDefault(s => s.Selector != null) ?? skills[0];
            for (int i = 0; i < skills.Count; i++)
            {
                // Returns Attack for the first skill, in list order, that reaches the target from
                // the current position while the target is visible; no movement is needed.
                if (skills[i].Selector != null && skills[i].Selector.RangeCast(_current, target) && controller.CanSeen(_current, target))
                {
                    DecisionSkill = skills[i];
                    attackCount++;
                    DecisionPosition = target.Position;
                    return Decision.Attack;
                }
            }
            // The search ring runs from the smallest minimum range out to rangeSkill's range.
            var infos = GetPositionInfo((borderSkill.Selector.MinRange, rangeSkill.Selector.Range), target);
            if (infos.Count == 0) // move
            {
                Logger.Log("無可行走的點 !!");
                DecisionPosition = target.Position;
                return Decision.Move;
            }
            // This query is lazy, so Count, Any and the later Where each enumerate it again and
            // rerun GetFirstAvaliableSkill for every point.
            var avaliables = infos.Select(info =>
            {
                var skill = GetFirstAvaliableSkill(skills, info.remainAP, info.distanceToEnemy, _current.SkillRangeAdd);
                return (info, skill);
            })
            .Where(a => a.info.distanceToEnemy < rangeSkill.Selector.Range + _current.SkillRangeAdd)
            .Select(a =>
            {
                var ai = new PointInfo();
                ai.position = a.info.position;
                ai.remainAP = a.info.remainAP;
                ai.distanceToEnemy = a.info.distanceToEnemy;
                ai.skill = a.skill;
                // E.g. AP 10, remainAP 7 and a skill costing 4 give 3 walked plus 4 = 7; with no
                // skill it is 3.
                ai.totalCostAP = a.skill == null ? _current.AP - a.info.remainAP : a.skill.ActionPointCost + (_current.AP - a.info.remainAP);
                return ai;
            });
            if (avaliables.Count() == 0)
            {
                // No ranked point qualifies, so the unit heads straight for the target if a
                // NavMesh path exists; otherwise it rests.
                if (NavMesh.CalculatePath(Current.Position, target.Position, BattleController.AreaMask, path))
                {
                    DecisionPosition = target.Position;
                }
                else
                {
                    Logger.LogError("真的選不到位置");
                    return Decision.Rest;
                }
            }
            else
            {
                try
                {
                    // 走到最近點
                    if (avaliables.Any(info => info.skill != null))
                    {
                        // Among points that allow a skill, take the group with the lowest total AP
                        // cost, then the point in it closest to the target.
                        var info = avaliables.Where(info => info.skill != null).GroupBy(x => x.totalCostAP).MinBy(g => g.Key).MinBy(info => info.distanceToEnemy);
                        DecisionPosition = info.position;
                    }
                    else
                    {
                        // No point allows a skill, so the cheapest walk group is used and the unit
                        // just moves closer.
                        var info = avaliables.GroupBy(x => x.totalCostAP).Where(g => g.Count() > 0).MinBy(g => g.Key).MinBy(info => info.distanceToEnemy);
                        DecisionPosition = info.position;
                        Logger.Log("沒有技能可以用 !!");
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception from the ranking, such as MinBy on an empty sequence, makes
                    // the unit rest this turn.
                    Logger.LogError($"戰鬥 AI 發生錯誤，{Current} 休息一回合");
                    Logger.LogError(ex);
                    return Decision.Rest;
                }
            }
            return Decision.Move;
        }

        /// <summary>
        /// 取得攻擊目標
        /// </summary>
        /// <returns></returns>
        public IBattleComponent GetTarget()
        {
            return GetTarget(GetAttackRange());
        }

        public IBattleComponent GetTarget((float, float) range)
        {
            // Chooses the living enemy unit nearest to the current unit by horizontal distance,
            // excluding the unit itself.
            return controller.Unit
                .Where(unit => unit != _current && _current.IsEnemy(unit) && unit.HP > 0)
                .MinBy(unit => unit.Position.HorizontalDistance(_current.Position));
        }

        private SkillNodeItem GetFirstAvaliableSkill(IList<SkillNodeItem> skills,
            int ap, float range, int extraRange)
        {
            // Scans from the end of the list, so given GetAvaliableSkill's descending BasicAttack
            // order, the entries ranked lowest by BasicAttack are tried first.
            for (int i = skills.Count - 1; i >= 0; i--)
            {
                // A skill fits when AP covers its cost and the distance lies between its minimum
                // range and its range plus extraRange.
                if (skills[i].ActionPointCost <= ap &&
                    skills[i].Selector != null &&
                    skills[i].Selector.Range + extraRange >= range &&
                    skills[i].Selector.MinRange <= range)
                {
                    return skills[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 找所有可以攻擊 target 的位置
        /// </summary>
        /// <param name="range">可以攻擊的範圍</param>
        /// <param name="target">目標</param>
        /// <param name="infoModifyFunc">修改資訊的方法</param>
        /// <returns></returns>
        public IList<PointInfo> GetPositionInfo((float, float) range, IBattleComponent target,
            PointInfoModifyFunc infoModifyFunc = null)
        {

            List<PointInfo> infos = new List<PointInfo>();
            // Search radius covers the target's body, the maximum range and the unit's bonus
            // range; the sampled square has side 2r with points every 0.2 units.
            var r = target.Radius + range.Item2 + _current.SkillRangeAdd;

            pointGenerator.Width = pointGenerator.Height = r * 2;
            pointGenerator.TexelSize = .2f;
            foreach (Vector3 unitPoint in pointGenerator.GetPoints())
            {
                var p = unitPoint + target.Position;
                float distance = target.Position.HorizontalDistance(p);
                // Points inside the minimum range are dropped before any costly query.
                if (distance < range.Item1) { continue; }
                var rayOrigin = p + Vector3.up * 2;
                // Casts down from 2 units above over 4 units, ignoring triggers, to find ground
                // under the point.
                if (!Physics.Raycast(rayOrigin, Vector3.down, out raycastHit, 4, Physics.AllLayers, QueryTriggerInteraction.Ignore)) { continue; }
                if (!NavMesh.SamplePosition(raycastHit.point, out navMeshHit, .25f, BattleController.AreaMask)) { continue; }
                // The ground hit must sit within 0.1 of the NavMesh, not merely within the 0.25
                // sampling radius.
                if (navMeshHit.distance > .1f) { continue; }

                distance = Current.Position.HorizontalDistance(navMeshHit.position);
                // Straight-line distance is a cheap check first, since the walked path can only be
                // as long or longer.
                if (distance > Current.MaxMoveRange) { continue; }
                // The hit point found here is what distanceToEnemy is measured from below.
                Physics.Linecast(target.Position, p, out raycastHit);
                // The target must be able to see a spot at NPC capsule height above the point.
                if (!controller.CanSeen(target, navMeshHit.position + Vector3.up * GameConfig.NpcCapsuleHeight)) { continue; }
                if (!NavMesh.CalculatePath(Current.Position, navMeshHit.position, BattleController.AreaMask, path)) { continue; }
                if (path.status != NavMeshPathStatus.PathComplete) { continue; }
                distance = Fenratro.Utility.Extensions.HorizontalMagnitude(path.corners);
                if (distance > Current.MaxMoveRange) { continue; }
                // E.g. a 5.2-unit path with 2 units per AP costs ceil(2.6) = 3 AP.
                int needAp = Mathf.CeilToInt(distance / Current.MoveRangePerAP);
                var info = new PointInfo
                {
                    position = navMeshHit.position,
                    remainAP = Current.AP - needAp,
                    distanceToEnemy = raycastHit.point.HorizontalDistance(target.Position) - target.Radius
                };
                infos.Add(info);
            }
            return infos;
        }

        public IList<SkillNodeItem> GetAttackSkills()
        {
            return GetAvaliableSkill(_current, _current.AP);
        }

        public List<SkillNodeItem> GetAvaliableSkill(BattleUnit current, int ap)
        {
            // Keeps skills the unit can pay AP for and whose hurt type its weapon allows;
            // MoveSelector skills also need enough MP.
            return current.Skills
                .Where(s => s.ActionPointCost <= current.AP
                    && current.WeaponCheck(s.HurtType)
                    && (s.Selector is MoveSelector ? s.ManaCost <= current.MP : true))
                .OrderByDescending(s => s.BasicAttack)
                .ToList();
        }


        #endregion

        #region IBattleAI Methods

        /// <summary>
        /// Ignores the passed enemies and uses the nearest living enemy from GetTarget.
        /// </summary>
        public IBattleComponent GetTarget(IEnumerable<IBattleComponent> enemys)
        {
            return GetTarget();
        }

        public void OnEvent(BattleEventType eventType, params object[] args)
        {

        }

        #endregion
    }
}
