/*
 * Runs a healing skill end to end. It picks the units the caster does not count as enemies,
 * temporarily adds the skill's and the equipment's buffs, fires the before-heal events, spends AP
 * and MP, and plays the cast animation up to its last attack event. It then evaluates the
 * "fm_heal" formula once per target through the shared MoonSharp script, adds each positive result
 * to that target's HP, and raises the healed events and aggro. Last, it removes the temporary
 * buffs and waits out the rest of the animation. The formula reads globals set on
 * Formula.SharedScript, so every Set call must run before the evaluation that depends on it.
 */
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Utility;
using DG.Tweening;
using Fenratro.Animation;
using Fenratro.Features;
using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    public class HealProcessStrategy : BattleProcessStrategy
    {
        /// <summary>
        /// Loaded once per strategy instance; FormulaItem.Default is used when the data lookup
        /// returns null.
        /// </summary>
        private FormulaItem fmHeal;

        public HealProcessStrategy(BattleController controller, IDataProvider data, IResourceProvider resource) :
            base(controller, data, resource)
        {
            fmHeal = data.Get<FormulaItem>("fm_heal") ?? FormulaItem.Default;
        }

        public override async Task Process(AttackEventArgs e)
        {
            // The predicate keeps only units the attacker does not treat as enemies, so foes in
            // the selected area are never healed.
            var units = FilterUnit(e, unit => !e.Attacker.IsEnemy(unit));

            // 釋放者增加buff
            if (e.Skill.Buffer.HasData())
            {
                // The skill's buffs are added before the formula globals are set, so their
                // properties count in the heal; they are removed again after aggro is processed.
                foreach (var buff in e.Skill.Buffer)
                {
                    if (buff != null)
                    {
                        e.Attacker.Buffer.Add(buff);
                    }
                }
            }

            // 裝備增加Buff
            EquipBuff(e);

            // 治療前事件
            e.Attacker.OnEvent(BattleEventType.BeforeHeal, e.Skill);
            // The before-heal event goes first to the caster and then to the controller, which
            // also receives the caster.
            controller.OnEvent(BattleEventType.BeforeHeal, e.Skill, e.Attacker);

            // 使用技能
            controller.Print("MsgUseSkill", e.Attacker, e.Skill);

            // 攻擊角度
            // 選擇技能角度
            e.Attacker.Object.transform.LookAtHorizontal(e.Point);

            // 計算AP MP 消耗 使用技能
            ProcessSkillAPCost(e, false);
            ProcessSkillMPCost(e, false);

            // 執行攻擊動畫及技能選中效果
            controller.EffectTargets.Clear();
            // The controller's effect list is replaced, not appended to, so only this cast's
            // targets get the selection effect.
            controller.EffectTargets.AddRange(units.Select(item => item.Object));

            // Holds the part of the clip left after the last attack event. It stays 0 when there
            // is no animation name, no clip, no event track or no attack node, and then the end
            // wait is skipped.
            float transitionTime = 0;
            if (!e.Skill.AnimationName.IsNullOrEmpty())
            {
                float time = 0;
                AnimationClip clip = PlaySkillAnimation(e.Attacker.Owner, e.Skill.AnimationName);
                if (clip)
                {
                    time = clip.length;

                    // 取得技能動畫事件點
                    var track = AnimatorEventPlayer.GetEventTrackByName(e.Skill.AnimationName);
                    if (track != null)
                    {
                        // FindLast picks the latest attack event. Example: a clip 2.0 s long with
                        // its last attack node at 1.2 s waits 1.2 s before healing, then 0.8 s at
                        // the end.
                        var node = track.EventList.FindLast(eventNode => eventNode is BattleAttackEventNode);
                        if (node != null)
                        {
                            time = node.time;
                            transitionTime = clip.length - time;
                        }
                        
                    }
                }

                // Waits until the attack event, or for the whole clip length when no attack node
                // was found.
                await time;
            }

            // 傷害計算
            DamageInfo damageInfo = new DamageInfo(e);

            var hurtEquipAttack = e.Attacker.GetAttackFromEquip(e.Skill.HurtType);
            // Buff properties are percentages: a SkillDamageFactor of 20 gives a factor of 1.2.
            var skillDamageFactor = 1 + e.Attacker.Buffer.GetBattleProperty(BattleProperty.SkillDamageFactor) * 0.01f;
            var equipDamageFactor = 1 + e.Attacker.Buffer.GetBattleProperty(BattleProperty.EquipDamageFactor) * 0.01f;

            // All unit properties go in as globals first, so the formula can use them next to the
            // skill-specific values set below.
            Helper.ApplyBattleUnitProperties(Formula.SharedScript, e.Attacker);
            Formula.SharedScript.Globals.Set("SkillDamage", DynValue.NewNumber(e.Skill.BasicAttack * skillDamageFactor));
            Formula.SharedScript.Globals.Set("EquipDamage", DynValue.NewNumber(hurtEquipAttack * equipDamageFactor));
            Formula.SharedScript.Globals.Set("TargetCount", DynValue.NewNumber(units.Count));
            // These globals are the same for every target; only Distance is reset inside the loop.
            Formula.SharedScript.Globals.Set("ApCost", DynValue.NewNumber(e.ApCost));
            for (int i = 0; i < units.Count; i++)
            {
                var target = units[i];
                
                float rangeDiff = target.Position.HorizontalDistance(damageInfo.source.Position);
                // The distance is horizontal only and is measured from damageInfo.source, not
                // necessarily the attacker object.
                Formula.SharedScript.Globals.Set("Distance", DynValue.NewNumber(rangeDiff));

                // Each evaluation sees the Distance just set for this target. Results of zero or
                // less add no entry, so that target gets no event, HP change or message.
                int heal = fmHeal.EvaluateToInt();

                if (heal > 0)
                {
                    Damage damage = new Damage(target) {value = heal};
                    damageInfo.damage.Add(damage);
                }
            }

            // Raised with the full list before any HP changes, so changes that listeners make to
            // damageInfo.damage are what the loop below applies.
            e.Attacker.OnEvent(BattleEventType.AfterDamageInfo, e.Attacker, damageInfo);
            for (int i = 0; i < damageInfo.damage.Count; i++)
            {
                var target = damageInfo.damage[i].target;
                // BeforeHealed runs before the value is read, so a handler that changes this
                // Damage's value changes both the HP added and the printed amount.
                target.OnEvent(BattleEventType.BeforeHealed, e.Attacker, damageInfo.damage[i], damageInfo);
                target.HP += damageInfo.damage[i].value;
                //输出将要输出的血量
                controller.Print(target, MessageType.Heal, "MsgReceiveHeal", e.Attacker, target,
                    damageInfo.damage[i].value);
                target.OnEvent(BattleEventType.AfterHealed, e.Attacker, damageInfo.damage[i], damageInfo);
            }

            e.Attacker.OnEvent(BattleEventType.AfterHeal, e.Skill, damageInfo);
            
            // Aggro is computed from the same damageInfo that was applied.
            ProcessAggro(damageInfo);

            // 移除技能增加的Buff
            if (e.Skill.HasBuffer())
            {
                // Mirrors the additions made before the heal, so the caster keeps none of the
                // skill's temporary buffs.
                foreach (var buff in e.Skill.Buffer)
                {
                    if (buff != null)
                    {
                        e.Attacker.Buffer.Remove(buff);
                    }
                }
            }

            // The false argument undoes the equipment buffs added earlier in this method.
            EquipBuff(e, false);

            // 結束動畫
            if (transitionTime > 0)
            {
                // Waits out the clip after the attack event so the next action does not cut the
                // animation short.
                await transitionTime;
            }
        }
    }
}
