/*
 * Decides one battle turn for an AI unit. It ranks living enemies by distance and by attack score,
 * and living allies by heal score. It maps these lists to a status and turns the status into a
 * Decision such as Attack, Move, UseItem or Rest. Chosen skills and positions go out through
 * DecisionSkill and DecisionPosition, not the return value. GetUseSkillDecision is the shared
 * core: it attacks from where the unit stands when it can, or else searches walkable points inside
 * skill ranges and returns Move.
 */
using Fenratro;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Fenratro.Battle
{
    public class MotivationalAI : HatredAI
    {
        private AIStatus prevStatus;
        private List<DecisionInfo> info = new List<DecisionInfo>();

        public MotivationalAI(IBattleComponent unit, BattleController controller) : base(unit, controller)
        {
        }

        public override Decision Evaluate()
        {
            // Living units hostile to this unit, nearest first by horizontal distance.
            BattleUnit[] nearestEnemys = controller.Unit
                .Select((target) => new { target = target, distance = Utility.Extensions.HorizontalDistance(target.Position, unit.Position) })
                .Where(a => a.target.HP > 0 && a.target.IsEnemy(unit))
                .OrderBy(a => a.distance)
                .Select(a => a.target)
                .ToArray();

            // The same enemies ranked again by GetAttackScore, highest first. OrderByDescending is
            // stable, so equal scores keep the nearest-first order.
            BattleUnit[] enemys = nearestEnemys
                .Select((target) => new { target, score = GetAttackScore(target) })
                .OrderByDescending(a => a.score)
                .Select(a => a.target)
                .ToArray();

            // Living non-hostile units with a positive heal score, most in need first.
            BattleUnit[] supportTeam = controller.Unit
                .Select((target) => new { target = target, score = GetHealScore(target) })
                .Where(a => a.target.HP > 0 && a.score > 0 && !a.target.IsEnemy(unit))
                .OrderByDescending(a => a.score)
                .Select(a => a.target)
                .ToArray();

            AIStatus status = GetStatus(enemys, supportTeam);

            {
                switch (status)
                {
                    case AIStatus.Attack:
                        {
                            // First pass: try the best-scored enemies in order and stop at the
                            // first one that yields Attack. Each call may still set
                            // DecisionPosition while returning Move or Rest.
                            for (int i = 0; i < enemys.Length; i++)
                            {
                                Decision decision = GetUseSkillDecision(enemys[i], GetAttackSkillScore);

                                if (decision == Decision.Attack)
                                {
                                    Logger.Log($"{unit} AI 決定打 {enemys[i]}");
                                    return decision;
                                }
                            }

                            // Second pass over the same enemies, nearest first.
                            for (int i = 0; i < nearestEnemys.Length; i++)
                            {
                                Decision decision = GetUseSkillDecision(nearestEnemys[i], GetAttackSkillScore);

                                if (decision == Decision.Attack)
                                {
                                    Logger.Log($"{unit} AI 決定打 {nearestEnemys[i]}");
                                    return decision;
                                }
                            }

                            Logger.LogError($"{unit} 完全打不到人，走預設流程 !!");

                            // When nothing can be hit now, the top-scored enemy is used to get a
                            // Move toward a point in skill range. Both arrays hold the same units,
                            // so null means there is no living enemy.
                            BattleUnit unitToAttack = enemys.FirstOrDefault() ?? nearestEnemys.FirstOrDefault();

                            if (unitToAttack == null) { return Decision.Rest; }

                            Logger.Log($"{unit} AI 決定打 {unitToAttack}");
                            return GetUseSkillDecision(unitToAttack, GetAttackSkillScore);
                        }
                    case AIStatus.Rest:
                        {
                            return Decision.Rest;
                        }
                    case AIStatus.Heal:
                        {
                            // Picks the battle-usable medicine whose HP gain is closest to the HP
                            // missing. For example, with 40 HP missing, potions of 30 and 60 give
                            // 10 versus 20, so the 30 one is chosen.
                            InventoryEx medicine = unit.Character.Inventory
                                .Select((item) => new { item = item, normal = item.Item as NormalInventoryItem })
                                .Where(a =>
                                {
                                    if (a.normal == null) { return false; }
                                    if (a.normal.Type != InventoryType.Drug_Medicine) { return false; }
                                    if (a.normal.UseTIme != InventoryUseTime.All &&
                                        a.normal.UseTIme != InventoryUseTime.Battle) { return false; }
                                    return a.normal.Property[CharacterProperty.HP] > 0;
                                })
                                .OrderBy(a => Mathf.Abs(unit.MaxHP - unit.HP - a.normal.Property[CharacterProperty.HP]))
                                .Select(a => a.item)
                                .FirstOrDefault();

                            if (medicine != null)
                            {
                                // The item use is queued as a controller event at the unit's own
                                // position.
                                controller.CreateInventoryEvent(unit as BattleUnit, unit.Position, medicine);
                                Logger.LogError($"{unit} 使用 {(medicine.Item.Id)} ({(medicine.Item.Name)}) !!");
                                return Decision.UseItem;
                            }
                            else
                            {
                                // Without medicine, a heal skill aimed at the unit itself is
                                // tried; this can also end as Move or Rest.
                                return GetUseSkillDecision(unit, GetHealSkillScore);
                            }
                        }
                    case AIStatus.Aid:
                        {
                            // Heals the ally at the top of supportTeam; an empty list yields Rest.
                            BattleUnit unitToHeal = supportTeam.FirstOrDefault();
                            if (unitToHeal == null) { return Decision.Rest; }

                            return GetUseSkillDecision(unitToHeal, GetHealSkillScore);
                        }
                    case AIStatus.Assist:
                        {
                            return Decision.Rest;
                        }
                    case AIStatus.Fear:
                        {
                            //逃跑
                            BattleUnit enemy = enemys.MinBy((target) => Utility.Extensions.HorizontalDistance(target.Position, unit.Position));
                            // Candidate points within the move range are each scored, through the
                            // callback, by their distance to the closest living enemy.
                            IList<PointInfo> points = GetPositionInfo((0f, unit.MaxMoveRange), enemy, (ref PointInfo pointInfo) =>
                            {
                                Vector3 currentPosition = pointInfo.position;
                                pointInfo.distanceToEnemy = enemys.Min(target => Utility.Extensions.HorizontalDistance(target.Position, currentPosition));
                            });
                            // Only points that leave AP after the move qualify, and the one
                            // farthest from all enemies wins.
                            IOrderedEnumerable<PointInfo> ordered = points
                                .Where((info) => info.remainAP > 0)
                                .OrderByDescending(info => info.distanceToEnemy);
                            DecisionPosition = ordered.FirstOrDefault()?.position ?? Vector3.zero;

                            (points as IDisposable)?.Dispose();

                            // Vector3.zero also stands for "no point found", so a real candidate
                            // exactly at the world origin also gives Rest.
                            return DecisionPosition != Vector3.zero ? Decision.Move : Decision.Rest;
                        }
                }

                // Reached for any status value that no case above handles.
                Logger.LogError("AI ERROR !!");
                return Decision.Rest;
            }
        }

        protected override float GetHealScore(IBattleComponent target)
        {
            // The score rises twice as fast as HP is lost and caps at 1. If PercentageHP is a 0–1
            // fraction, 0.8 scores 0.4, 0.5 or less scores 1, and full HP scores 0, which keeps
            // healthy allies out of supportTeam.
            return Mathf.Clamp01((1 - target.PercentageHP) * 2);
        }

        /// <summary>
        /// The scoring function decides which skills GetSkills offers. The result is Attack with
        /// DecisionSkill and DecisionPosition set, Move with DecisionPosition set, or Rest.
        /// </summary>
        protected Decision GetUseSkillDecision(IBattleComponent target, Func<ISkillNode, float> func)
        {
            // Blink and charge skills are dropped up front when they have no valid destination
            // toward this target.
            ISkillNode[] skills = CheckDisplacementSkill(GetSkills(func), target).ToArray();
            float enemyDistance = Utility.Extensions.HorizontalDistance(target.Position, unit.Position);
            bool canSeen = controller.CanSeen(unit, target);

            // Each cast range is widened by the target's radius, and its minimum is raised to at
            // least that radius. For example, (0, 3) against radius 0.5 becomes (0.5, 3.5).
            List<(float, float)> castRanges = GetSkillRanges(skills);
            for (int i = 0; i < castRanges.Count; i++)
            {
                castRanges[i] = (
                    Mathf.Max(castRanges[i].Item1, target.Radius),
                    target.Radius + castRanges[i].Item2
                );
            }

            // Attacking in place needs a range that already contains the current distance and also
            // line of sight. If either fails, the code falls through to the point search.
            if (castRanges.Any((r) => enemyDistance.Between(r)) && canSeen)
            {
                // When no skill is returned for the current AP and distance, the unit rests rather
                // than moving to a new position.
                ISkillNode node = GetFirstAvaliableSkill(skills, unit.AP, enemyDistance, target);

                if (node != null)
                {
                    Vector3 destination = target.Position;

                    DecisionSkill = node;

                    // A charge skill aims at the charge landing point when one is found, and
                    // otherwise at the target. That point is then snapped onto the ground by a
                    // vertical linecast reaching one unit up and one unit down.
                    if (node.Selector is ChargeSelector charge)
                    {
                        if (charge.CheckChargePosition(unit, target, controller.CanSeen, out Vector3 position))
                        {
                            destination = position;
                        }

                        if (Physics.Linecast(destination + Vector3.up, destination + Vector3.down, out RaycastHit hit, controller.GroundMask, QueryTriggerInteraction.Ignore))
                        {
                            destination = hit.point;
                        }
                        else
                        {
                            Logger.LogError("NavMesh 與 MeshCollider 沒有重疊 !!");
                        }
                    }
                    else if (!(node.Selector is UnitAirSelector) && !(node.Selector is MovableCircleSelector))
                    {
                        // Selectors other than unit-air and movable-circle must also pass their
                        // own range cast; otherwise the turn is Rest.
                        if (!node.Selector.RangeCast(unit, target)) { return Decision.Rest; }
                    }

                    DecisionPosition = destination;
                    return Decision.Attack;
                }
                else
                {
                    return Decision.Rest;
                }
            }

            // points keeps each disposable collection so the finally block can release it, while
            // pointinfos gathers the candidates from all ranges.
            List<PointInfoCollection> points = new List<PointInfoCollection>();
            List<PointInfo> pointinfos = new List<PointInfo>();

            for (int i = 0; i < castRanges.Count; i++)
            {
                IList<PointInfo> info = GetPositionInfo(castRanges[i], target);
                if (info.Count != 0)
                {
                    pointinfos.AddRange(info);
                    points.Add(info as PointInfoCollection);
                }
            }

            Logger.Log($"{castRanges.ToString(r => r.Item1 + " ~ " + r.Item2)} 範圍內有 {pointinfos.Count} 個點可以站立");
            if (pointinfos.Count == 0)
            {
                Logger.LogError("無可行走的點 !!");
                // With no standable point at all, the unit still moves straight toward the
                // target's position.
                DecisionPosition = target.Position;
                return Decision.Move;
            }
            try
            {
                // If the chosen candidate carries no skill, the unit heads for the target itself.
                // Any exception during the search is logged with the unit's HP, AP, MP and skill
                // list, and the turn becomes Rest.
                PointInfo info = GetAvaliablePointInfo(pointinfos, skills, target)
                    .FirstOrDefault();

                if (info.skill != null) { DecisionPosition = info.position; }
                else { DecisionPosition = target.Position; }               
                return Decision.Move;
            }
            catch (Exception ex)
            {
                Logger.LogError($"戰鬥 AI 發生錯誤，{unit} 休息一回合");
                Logger.LogError($"HP = {unit.HP}, MaxHP = {unit.MaxHP}, HP% = {unit.PercentageHP}\r\n" +
                    $"AP = {unit.AP}, MaxAP = {unit.MaxAP}, AP% = {unit.PercentageAP}\r\n" +
                    $"MP = {unit.MP}, MaxMP = {unit.MaxMP}, MP% = {unit.PercentageMP}\r\n" +
                    $"{skills.ToString(s => $"Id = {s.Id}, Name = {s.Name}")}"
                    );
                Logger.LogError(ex);
                return Decision.Rest;
            }
            finally
            {
                // Runs after either the successful return or the catch, and disposes each point
                // collection gathered above.
                for (int i = 0; i < points.Count; i++)
                {
                    points[i].Dispose();
                }                
            }
        }

        /// <summary>
        /// Filters skills lazily. Skills with no selector are skipped; blink and charge skills pass
        /// only if a valid destination toward the target exists, and all others pass unchanged. The
        /// computed position itself is not kept.
        /// </summary>
        IEnumerable<ISkillNode> CheckDisplacementSkill(IEnumerable<ISkillNode> skills, IBattleComponent target)
        {
            foreach (ISkillNode s in skills)
            {
                Vector3 position = Vector3.zero;
                if (s.Selector == null) { continue; }
                switch (s.Selector)
                {
                    case BlinkSelector blink:
                        {
                            if (!blink.CheckBlinkPosition(unit, target, out position)) { continue; }
                            yield return s;
                            continue;
                        }
                    case ChargeSelector charge:
                        {
                            if (!charge.CheckChargePosition(unit, target, controller.CanSeen, out position)) { continue; }
                            yield return s;
                            continue;
                        }
                    default:
                        yield return s;
                        continue;
                }
            }
        }

        struct DecisionInfo
        {
            public Decision decision;
            public Vector3 position;
            public ISkillNode skill;
        }
    }
}
