/*
 * Runs one skill use from start to finish and then any counter-attacks it triggers. Process calls
 * AttackAsync for the attacker's skill. AttackAsync adds the skill's buffers and equipment buffs,
 * validates the target selection, pays AP/MP, plays the animation, and resolves deaths. OnDamage
 * runs before the animation and resets the attacker's trick, critical and combo counters.
 * DamagePrint runs after the animation's outer task and applies HP loss, property gains, hatred
 * and equipment breakage. Every exit path from AttackAsync removes the skill buffers and calls
 * EquipBuff(e, false), so buffs never outlive one attack.
 */
namespace Fenratro.Battle
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using UnityEngine;
    using Fenratro;
    using Fenratro.Animation;
    using Fenratro.Data;
    using Fenratro.Resource;
    using Fenratro.Utility;

    public class AttackProcessStrategy : BattleProcessStrategy
    {
        /// <summary>
        /// Break-chance formula for the target's cloth, checked in DamagePrint only when a hit
        /// deals positive damage.
        /// </summary>
        private Fenratro.Data.FormulaItem fmArmorBrokeProb;

        /// <summary>
        /// Break-chance formula for the attacker's weapons, checked in DamagePrint on every attack.
        /// </summary>
        private Fenratro.Data.FormulaItem fmWeaponBrokeProb;

        public AttackProcessStrategy(BattleController controller, IDataProvider data, IResourceProvider resource)
            : base(controller, data, resource)
        {
            // A missing data entry falls back to FormulaItem.Default, so both fields are never
            // null after construction.
            this.fmWeaponBrokeProb = data.Get<FormulaItem>("fm_weapon_broke_prob") ?? FormulaItem.Default;
            this.fmArmorBrokeProb = data.Get<FormulaItem>("fm_armor_broke_prob") ?? FormulaItem.Default;
        }

        public override async Task Process(AttackEventArgs e)
        {
            var attack = AttackAsync(e, this.controller.Unit);
            await attack;
            // A null result covers several cases: every unit already down, a failed target or
            // blink validation, or the attacker dying during its own attack.
            if (attack.Result is null || !attack.Result.damage.HasData())
            {
                return;
            }

            foreach (var item in attack.Result.damage)
            {
                // A counter-attack is launched only if the damaged unit is flagged for it, is
                // still alive after the hit, and has a counter skill. It is aimed at the original
                // attacker's position. Each one runs sequentially through the same AttackAsync
                // pipeline.
                if (item.isCounterAttack && item.target.HP > 0 && item.counterAttackSkill != null)
                {
                    var counterAttack = new AttackEventArgs(item.target, e.Attacker.Position, item.counterAttackSkill, false);
                    item.target.OnEvent(BattleEventType.CounterAttack, counterAttack);
                    this.controller.Print(item.target, MessageType.CounterAttack, "MsgLaunch", new object[] { item.counterAttackSkill });
                    await AttackAsync(counterAttack, this.controller.Unit);
                }
            }

            foreach(var unit in this.controller.Unit)
            {
                // Units outside this attack's damage list are notified only when three checks
                // pass: the unit is not the attacker, the attacker is within the unit's
                // counter-attack range, and the controller's visibility check between them passes.
                if(!ReferenceEquals(unit, e.Attacker) &&unit.IsInCounterAttackRange(e.Attacker) &&
                    attack.Result.damage.FindIndex(u => u.target.Equals(unit)) <= -1 &&
                    this.controller.CanSeen(e.Attacker, unit))
                {
                    unit.OnEvent(BattleEventType.AttackInCounterAttackRange, e.Attacker);
                }
            }
        }

        private async Task<DamageInfo> AttackAsync(AttackEventArgs e, IEnumerable<BattleUnit> target)
        {
            // All returns true for an empty collection, so an empty unit list also yields null.
            if (target.All(unit => unit.HP <= 0))
            {
                return null;
            }

            e.Attacker.WeaponCheckPose(e.Skill.HurtType);
            await 0;
            this.EquipBuff(e);

            // Skill buffers are added before BeforeAttack fires, so handlers and CreateDamageInfo
            // already see them; RemoveSkillBuffer undoes this on every exit.
            if (e.Skill.HasBuffer())
            {
                foreach (var item in e.Skill.Buffer)
                {
                    if (item is null)
                    {
                        continue;
                    }
                    e.Attacker.Buffer.Add(item);
                }
            }

            e.Attacker.OnEvent(BattleEventType.BeforeAttack, e.Skill);
            this.controller.OnEvent(BattleEventType.BeforeAttack, e.Skill, e.Attacker);
            var damageInfo = CreateDamageInfo(e);
            // The comparison uses the exact runtime type, so subclasses of UnitSelector or
            // UnitAirSelector do not count as point-targeted.
            var needPoint = e.Skill.Selector?.GetType() == typeof(UnitSelector) ||
                e.Skill.Selector?.GetType() == typeof(UnitAirSelector);
            if (null == e.Skill.Selector || needPoint && damageInfo.damage.Count == 0)
            {
                RemoveSkillBuffer();
                this.EquipBuff(e, false);
                this.controller.Print(e.Attacker, MessageType.Message, "MsgPleaseSelectAvaliableTarget");
                return null;
            }

            if (needPoint)
            {
                // Only the first damage entry is checked for range and visibility; it also serves
                // as the blink target and camera target below.
                bool inRange = e.Skill.Selector.RangeCast(e.Attacker, damageInfo.damage[0].target);
                bool inSight = controller.CanSeen(e.Attacker, damageInfo.damage[0].target);
                if (!inRange || !inSight)
                {
                    RemoveSkillBuffer();
                    this.EquipBuff(e, false);
                    this.controller.Print(e.Attacker, "MsgTargetTooFar", damageInfo.damage[0].target);
                    return null;
                }
            }

            // point stays Vector3.zero unless CheckBlinkPosition succeeds and writes the
            // destination.
            var (blinkSelector, point) = (e.Skill.Selector as BlinkSelector, Vector3.zero);
            if (null != blinkSelector) // 檢查瞬移目標座標
            {
                if (damageInfo.damage.Count == 0 ||
                    !blinkSelector.CheckBlinkPosition(damageInfo.source, damageInfo.damage[0].target, out point))
                {
                    RemoveSkillBuffer();
                    this.EquipBuff(e, false);
                    this.controller.Print(e.Attacker, "MsgUnavaliableBlinkPosition");
                    return null;
                }
            }

            this.controller.Print("MsgUseSkill", e.Attacker, e.Skill);
            e.Attacker.FaceTo(e.Point);
            // Camera recentering needs both a selector range above 5 and an actual distance above
            // 5, since sqrMagnitude 25 means distance 5. Example: attacker at (0,0,0) and target
            // at (6,0,8) gives sqrMagnitude 100, so the camera moves to the midpoint (3,0,4).
            if (needPoint && e.Skill.Selector.Range > 5f)
            {
                var startPoint = e.Attacker.Position;
                var targetPoint = damageInfo.damage[0].target.Position;
                var distanceVect = startPoint - targetPoint;
                if (distanceVect.sqrMagnitude > 25.0f)
                {
                    var midPoint = (targetPoint + startPoint) * 0.5f;
                    this.controller.SetCameraPosition(midPoint);
                }
            }

            // Costs are paid only after all validation passes, so aborted attacks cost nothing;
            // the flag passed is the negation of e.NeedCounterAttack.
            this.ProcessSkillAPCost(e, !e.NeedCounterAttack);
            this.ProcessSkillMPCost(e, !e.NeedCounterAttack);
            // EffectTargets is replaced, not appended, with the scene objects of this attack's
            // targets.
            this.controller.EffectTargets.Clear();
            this.controller.EffectTargets.AddRange(
                from d in damageInfo.damage
                select d.target.Object);

            if (null != blinkSelector)
            {
                // The blink is timed by the first BattleBlinkEventNode in the skill's animation
                // track; with no track or no such node it happens at time 0.
                var blinkTime = 0f;
                var track = AnimatorEventPlayer.GetEventTrackByName(e.Skill.AnimationName);
                if (track != null)
                {
                    if (track.EventList.Find(node => node is BattleBlinkEventNode) is BattleBlinkEventNode bben)
                    {
                        blinkTime = bben.time;
                    }
                }
                this.Blink(blinkTime, damageInfo.source, damageInfo.damage[0].target, point);
            }

            e.Attacker.OnEvent(BattleEventType.AfterDamageInfo, e.Attacker, damageInfo);
            this.OnDamage(damageInfo);
            // The returned task yields a second task; the outer one is awaited before damage is
            // applied, and the inner one at the end, after deaths are resolved.
            var task = this.ProcessAnimation(e.Skill.AnimationName, damageInfo);
            await task;
            this.DamagePrint(damageInfo);
            this.ProcessAggro(damageInfo);
            foreach (var d in damageInfo.damage)
            {
                // HP is checked again after BeforeDead because its handlers may restore HP and so
                // prevent the death.
                if (d.target.HP <= 0)
                {
                    d.target.OnEvent(BattleEventType.BeforeDead);
                    if (d.target.HP <= 0)
                    {
                        d.target.Die();
                        this.controller.Remove(d.target);
                        this.controller.Print("MsgUnitDead", d.target);
                        d.target.OnEvent(BattleEventType.AfterDead);
                        e.Attacker.OnEvent(BattleEventType.Pwnd, d.target);
                    }
                }
            }

            await task.Result;
            e.Attacker.OnEvent(BattleEventType.AfterAttack, e.Skill, damageInfo, e.Attacker);
            Helper.ApplyBattleUnitProperties(Fenratro.Data.Formula.SharedScript, e.Attacker);
            this.ProcessInjured(e);
            RemoveSkillBuffer();
            this.EquipBuff(e, false);
            this.ProcessDead(e);
            // Returning null when the attacker died makes Process skip counter-attacks and range
            // notifications.
            if (e.Attacker.IsDead)
            {
                return null;
            }

            return damageInfo;

            // Mirrors the addition loop, skipping the same null entries, so exactly the buffers
            // added for this skill are removed.
            void RemoveSkillBuffer()
            {
                if (e.Skill.HasBuffer())
                {
                    foreach (var item in e.Skill.Buffer)
                    {
                        if (item is null)
                        {
                            continue;
                        }
                        e.Attacker.Buffer.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the animation. Weapon breakage is rolled first, then each target is handled
        /// in list order.
        /// </summary>
        private void DamagePrint(DamageInfo info)
        {
            var source = info.source;
            if (info.isCombo)
            {
                this.controller.Print(source, MessageType.Combo, "MsgRaiseComboAttack", new object[] { source, info.comboValue });
            }

            this.BrokeEquip(source[EquipType.MajorWeapon], this.fmWeaponBrokeProb, info.isCritical);
            // The minor weapon is rolled only for hurt types after Other up to and including
            // BladeSword in enum order.
            if (info.skill.HurtType > HurtType.Other && info.skill.HurtType <= HurtType.BladeSword)
            {
                this.BrokeEquip(source[EquipType.MinorWeapon], this.fmWeaponBrokeProb, info.isCritical);
            }

            foreach (var d in info.damage)
            {
                d.target.FaceTo(source);
                if (d.isDodge)
                {
                    this.controller.Print(d.target, MessageType.Dodge, "MsgUnitDodge", d.target);
                    // A dodged target skips everything below, including the AfterDamage and
                    // AfterAttackUnit events.
                    continue;
                }

                if (d.release > 0)
                {
                    d.target.Release = 0;
                    d.target.OnEvent(BattleEventType.Release, info, d);
                    this.controller.Print(d.target, MessageType.Release, "MsgResetRelease", d.target);
                }

                var messageType = info.isCritical ? MessageType.Critical : MessageType.Normal;
                var message = info.isCritical ? "MsgReceiveCriticalDamage" : "MsgReceiveDamage";
                this.controller.Print(d.target, messageType, message, source, d.target, d.value);
                if (d.isCounterAttack)
                {
                    d.target.CounterAttack = 0;
                    this.controller.Print(MessageType.CounterAttack, "MsgResetCounterAttack", d.target);
                }

                if (info.isTrick)
                {
                    this.controller.Print(d.target, MessageType.Trick, "MsgGainDebuffDueToTrick", d.target);
                }

                if (d.value > 0)
                {
                    // With the controller's HP lock on, neither HP nor properties change, but
                    // hatred and armor breakage still happen.
                    if (!this.controller.isLockHP)
                    {
                        d.target.HP -= d.value;
                        foreach (var p in info.property)
                        {
                            // The gain adds the skill-wide value to the per-target value. For
                            // example, 2 and -2 sum to 0, so nothing is applied or printed.
                            var propertyValue = p.Value + d.property[p.Key];
                            if (propertyValue != 0)
                            {
                                d.target[p.Key] += propertyValue;
                                // The display name comes from the string table entry
                                // "CharacterProperty" plus the enum's integer value, falling back
                                // to the enum name.
                                var key = this.data.Get<StringTableItem>("CharacterProperty" + (int)p.Key)?.StringValue ??
                                          p.Key.ToString();
                                this.controller.Print("MsgGainProperty", d.target, key, propertyValue);
                            }
                        }
                    }

                    if (d.target.AI is IHatredAI hatredAI)
                    {
                        hatredAI.AddHatred(source, d.value);
                    }

                    this.BrokeEquip(d.target[EquipType.Cloth], this.fmArmorBrokeProb, info.isCritical);
                }

                d.target.OnEvent(BattleEventType.AfterDamage, source, d, info);
                source.OnEvent(BattleEventType.AfterAttackUnit, info, d);
            }
        }

        /// <summary>
        /// Runs before the animation, so counters are consumed even though damage is only applied
        /// later in DamagePrint.
        /// </summary>
        private void OnDamage(DamageInfo info)
        {
            var source = info.source;
            if (info.isTrick)
            {
                source.Trick = 0;
            }

            if (info.isCritical)
            {
                source.Critical = 0;
            }

            if (info.isCombo)
            {
                // The combo bonus is granted as AP before the Combo counter is cleared.
                source.AP += info.comboValue;
                source.Combo = 0;
            }

            foreach (var d in info.damage)
            {
                // Target properties are refreshed before the Before events fire, so handlers see
                // current values.
                Helper.ApplyBattleUnitProperties(Fenratro.Data.Formula.SharedScript, d.target);
                source.OnEvent(BattleEventType.BeforeAttackUnit, info, d);
                d.target.OnEvent(BattleEventType.BeforeDamage, source, d, info);
                if (d.isDodge)
                {
                    d.target.Dodge = 0;
                }
            }
        }
    }
}
