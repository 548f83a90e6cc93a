/*
 * Resolves one skill use in battle: its AP and mana costs, the damage to each target, the
 * chance-based combat rolls, threat changes, and the timing of hit reactions. Subclasses implement
 * Process and build it from these protected helpers. CreateDamageInfo picks targets through the
 * skill's selector and writes attacker values into the shared MoonSharp script globals. It then
 * rolls mana, critical, trick and combo into one DamageInfo and calls CreateUnitDamage for each
 * target. ProcessAnimation later plays each target's reaction from that DamageInfo. The
 * controller's force and lock flags override the random rolls and the costs throughout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using EnumsNET;
using MoreLinq;
using DG.Tweening;
using UnityEngine;
namespace Fenratro.Battle
{
    using Data;
    using Resource;
    using Utility;
    using Artemis = Artemis.Entity;

    public abstract partial class BattleProcessStrategy : IBattleProcessStrategy
    {
        // 一些同時會用到的公式
        private FormulaItem fmInjured1;
        private FormulaItem fmInjured2;
        //中毒傷害減免
        private FormulaItem fmPoisonedDamageDown1;
        private FormulaItem fmPoisonedDamageDown2;
        //中毒傷害增加
        private FormulaItem fmPoisonedDamageUp1;
        private FormulaItem fmPoisonedDamageUp2;
        //攻熱傷害計算
        private FormulaItem fmAttack;

        //扭傷傷害計算
        private FormulaItem fmSprainedDamage1;
        private FormulaItem fmSprainedDamage2;
        //昏亂傷害計算
        private FormulaItem fmConfusedDamage1;
        private FormulaItem fmConfusedDamage2;
        /// <summary>
        /// Together with the trick formula above, these stay null when their data key is missing,
        /// because the constructor gives them no Default fallback; each use supplies its own fixed
        /// fallback instead.
        /// </summary>
        private FormulaItem fmTrickValue;
        private FormulaItem fmCriticalValue;
        private FormulaItem fmReleaseValue;
        private FormulaItem fmCounterValue;
        private FormulaItem fmComboValue;

        protected BattleController controller;
        protected IResourceProvider resource;
        protected IDataProvider data;

        private const float pushSpeedPerSecond = 0.1f;

        public abstract Task Process(AttackEventArgs e);

        /// <summary>
        /// Every formula is looked up once per strategy instance, so later changes to the data
        /// provider do not reach an existing strategy.
        /// </summary>
        public BattleProcessStrategy(BattleController controller, IDataProvider data, IResourceProvider resource)
        {
            this.controller = controller;
            this.data = data;
            this.resource = resource;

            fmInjured1 = data.Get<FormulaItem>("fm_injured1") ?? FormulaItem.Default;
            fmInjured2 = data.Get<FormulaItem>("fm_injured2") ?? FormulaItem.Default;
            fmPoisonedDamageDown1 = data.Get<FormulaItem>("fm_poisoned_damagedown1") ?? FormulaItem.Default;
            fmPoisonedDamageDown2 = data.Get<FormulaItem>("fm_poisoned_damagedown2") ?? FormulaItem.Default;
            fmPoisonedDamageUp1 = data.Get<FormulaItem>("fm_poisoned_damageup1") ?? FormulaItem.Default;
            fmPoisonedDamageUp2 = data.Get<FormulaItem>("fm_poisoned_damageup2") ?? FormulaItem.Default;
            fmAttack = data.Get<FormulaItem>("fm_attack") ?? FormulaItem.Default;
            fmSprainedDamage1 = data.Get<FormulaItem>("fm_sprained_damage1") ?? FormulaItem.Default;
            fmSprainedDamage2 = data.Get<FormulaItem>("fm_sprained_damage2") ?? FormulaItem.Default;
            fmConfusedDamage1 = data.Get<FormulaItem>("fm_confused_damage1") ?? FormulaItem.Default;
            fmConfusedDamage2 = data.Get<FormulaItem>("fm_confused_damage2") ?? FormulaItem.Default;
            // Unlike the entries above, these four keys have no FormulaItem.Default fallback;
            // their uses fall back to 10, 1.5, 0.75 and 1 respectively.
            fmTrickValue = data.Get<FormulaItem>("fm_trick_value");
            fmCriticalValue = data.Get<FormulaItem>("fm_critical_value");
            fmReleaseValue = data.Get<FormulaItem>("fm_release_value");
            fmCounterValue = data.Get<FormulaItem>("fm_cntat_value");
            fmComboValue = data.Get<FormulaItem>("fm_combo_value") ?? FormulaItem.Default;
        }

        #region Common

        /// <summary>
        /// 篩選符合技能選擇器規則以及將特定條件的角色加入名單
        /// </summary>
        protected List<BattleUnit> FilterUnit(AttackEventArgs e, Func<BattleUnit, bool> filter)
        {
            // The filter is applied before the selector runs, so the selector only sees units the
            // caller allows (for example, enemies of the attacker).
            var allUnit = controller.Unit.Where(filter).ToList();
            // Collect writes the selected units into the static BattleController.Overlaps buffer
            // and returns how many it wrote; the list passed in is only read here, which is why it
            // can be cleared and reused afterwards.
            int count = e.Skill.Selector.Collect(e.Attacker.Position, e.Point, allUnit, BattleController.Overlaps, e.Attacker.SkillRangeAdd); //獲取被選中的角色（多目標等）
            allUnit.Clear();

            // The results are copied out of the shared Overlaps buffer at once, because the next
            // Collect call anywhere would overwrite it.
            for (int i = 0; i < count; i++)
            {
                allUnit.Add(BattleController.Overlaps[i]);
            }
            return allUnit;
        }
        #endregion

        #region Process
        /// <summary>
        /// 執行消耗AP
        /// </summary>
        protected void ProcessSkillAPCost(AttackEventArgs e, bool isCounterAttack = false)
        {
            // A counter-attack never costs AP, although ProcessSkillMPCost below still charges
            // mana for one.
            if (controller.isLockAP || isCounterAttack)
                return;

            e.Attacker.AP -= e.ApCost;
        }

        /// <summary>
        /// 執行消耗內力
        /// </summary>
        protected void ProcessSkillMPCost(AttackEventArgs e, bool isCounterAttack = false)
        {
            if (controller.isLockMP)
                return;
            int cost = 0;
            // The attacker's SkillManaCostFactor is a percentage discount. With ManaCost 20 and a
            // factor of 25, the cost is floor(20 × 0.75) = 15, and a counter-attack doubles it to
            // 30.
            cost = Mathf.FloorToInt(e.Skill.ManaCost * (1 - e.Attacker.Buffer.GetBattleProperty(BattleProperty.SkillManaCostFactor) * 0.01f));
            if (isCounterAttack)
                cost *= 2;

            // A discount above 100 would make the cost negative, so it is raised to 0 first. It is
            // then capped at the current MP, so MP never goes below zero: with MP 12, a cost of 30
            // takes exactly 12.
            cost = Mathf.Max(cost, 0);
            cost = Mathf.Clamp(cost, 0, e.Attacker.MP);
            e.Attacker.MP -= cost;
        }

        /// <summary>
        /// 處理行動單位受傷問題
        /// </summary>
        protected void ProcessInjured(AttackEventArgs e)
        {
            if (e.Attacker.Injured > 0)
            {
                // This overload receives the attacker's Injured amount itself and grades it as
                // None, Half or full accumulation.
                Accumulate state = e.Attacker.GetDebufferAccumulate(e.Attacker.Injured);
                FormulaItem formula;
                // Half accumulation uses the first injury formula, and any higher state uses the
                // second; the HP loss is shown as a negative HP change.
                switch (state)
                {
                    case Accumulate.None:
                        return;
                    case Accumulate.Half:
                        formula = fmInjured1;
                        break;
                    default:
                        formula = fmInjured2;
                        break;
                }
                int value = formula.EvaluateToInt();
                e.Attacker.HP -= value;
                controller.PrintProp(e.Attacker, data.GetString("CharacterProperty400"), BattleProperty.HP, -value);
            }
        }

        /// <summary>
        /// 處理行動單位死亡問題
        /// </summary>
        protected void ProcessDead(AttackEventArgs e)
        {
            if (e.Attacker.IsDead)
            {
                // Die and Remove both run before the message is printed, so the controller no
                // longer holds this unit when the message is shown.
                e.Attacker.Die();
                controller.Remove(e.Attacker);
                controller.Print("MsgUnitDeadDueToInjured", e.Attacker);
            }
        }

        /// <summary>
        /// 計算裝備耐久問題
        /// </summary>
        protected void BrokeEquip(InventoryEx equip, FormulaItem formula, bool isCritical)
        {
            if (equip == null || equip.Item == null)
                return;
            // EnumsNET turns the item's level enum member into its underlying integer, which the
            // formula reads as ItemLevel.
            int level = Enums.GetMember(equip.Item.Level).ToInt32();
            int value = formula.EvaluateToInt(("ItemLevel", level));
            if (isCritical) value += 50;
            // The value is a percent chance, and a critical hit adds 50 before the clamp.
            // Random.Range(0, 100) with integers returns 0 to 99, so 100 always wears the item and
            // 0 never does; durability drops by at most 1 per call and never below 0.
            value = Mathf.Clamp(value, 0, 100);

            if (equip.Durability > 0 && value > UnityEngine.Random.Range(0, 100))
            {
                equip.Durability -= 1;
            }
        }
        #endregion

        #region Damage
        /// <summary>
        /// 計算傷害
        /// </summary>
        protected DamageInfo CreateDamageInfo(AttackEventArgs e)
        {
            // Only enemies of the attacker can be damaged here, however the selector's area is
            // shaped.
            var enemyList = FilterUnit(e, unit => e.Attacker.IsEnemy(unit)); //獲取被選中的角色（多目標等）

            HurtType type = e.Skill.HurtType;
            int attack = e.Attacker.GetAttackFromEquip(type);
            float skillDamageFactor = 1 + e.Attacker.Buffer.GetBattleProperty(BattleProperty.SkillDamageFactor) * 0.01f;
            float equipDamageFactor = 1 + e.Attacker.Buffer.GetBattleProperty(BattleProperty.EquipDamageFactor) * 0.01f;
            int yinyang = e.Attacker.Character.Data[CharacterProperty.YinAndYang].Value;

            // Attacker properties go into the shared script with an empty prefix argument, while
            // CreateUnitDamage applies each target's properties with "T". These globals must be
            // set before the Process* rolls and CreateUnitDamage, because their formulas read
            // them.
            Formula.SharedScript.ApplyBattleUnitProperties(e.Attacker, ""); //將全局腳本得數值重新計算（測量用）
            Formula.SharedScript.Globals.Set("SkillDamage", DynValue.NewNumber(e.Skill.BasicAttack * skillDamageFactor));
            Formula.SharedScript.Globals.Set("EquipDamage", DynValue.NewNumber(attack * equipDamageFactor));
            Formula.SharedScript.Globals.Set("TargetCount", DynValue.NewNumber(enemyList.Count));
            Formula.SharedScript.Globals.Set("ApCost", DynValue.NewNumber(e.ApCost));
            Formula.SharedScript.Globals.Set("PersonalityYinAndYang", DynValue.NewNumber(yinyang));
            Formula.SharedScript.Globals.Set("SkillYinAndYang", DynValue.NewNumber(e.Skill.YinAndYang));
            var retValue = new DamageInfo(e.Attacker, e.Skill)
            {
                isCounterAttack = !e.NeedCounterAttack, //是否為反擊攻擊（決定消耗與反擊）
                apCost = e.ApCost //AP消耗
            };

            // The order matters. ProcessMana fixes manaFactor, and ProcessCritical fixes
            // isCritical, before any target's damage is built from them. The rolls happen once per
            // skill use, not once per target.
            ProcessMana(e, retValue);
            ProcessCritical(e, retValue);
            ProcessTrick(e, retValue);
            ProcessCombo(e, retValue);

            // Forced pushing overrides whatever pushing distance the DamageInfo started with,
            // setting it to 3.
            if (controller.isForcePushing)
                retValue.pushingDistance = 3;

            // The attacker's poison and sprain penalties are negated, so they lower the damage
            // dealt to every target. The penalty is computed once and shared across all targets.
            float attackPoisoendValue = -GetDebuffDownValue(e.Attacker);

            for (int i = 0; i < enemyList.Count; i++)
            {
                Damage damage = CreateUnitDamage(retValue, enemyList[i], attackPoisoendValue);
                retValue.damage.Add(damage);
            }

            return retValue;
        }

        protected void ProcessCombo(AttackEventArgs e, DamageInfo info)
        {
            // A fully accumulated Cramped state zeroes the unit's Combo stat itself, not just this
            // roll, so the change lasts after this attack.
            if (e.Attacker.GetDebufferAccumulate(BattleProperty.Cramped) == Accumulate.All)
            {
                e.Attacker.Combo = 0;
            }
            if (e.Attacker.Combo > 0 || controller.isForceCombo)
            {
                // Combo is a percent chance, so Combo 30 succeeds when the roll in [0, 100) is
                // below 30. The combo count is at least 2, even if the formula gives less.
                if (UnityEngine.Random.Range(0f, 100f) < e.Attacker.Combo || controller.isForceCombo)
                {
                    var value = Mathf.Max(fmComboValue.EvaluateToInt(), 2);
                    info.comboValue = value;
                    info.isCombo = true;
                }
            }
        }

        protected void ProcessCritical(AttackEventArgs e, DamageInfo info)
        {
            // Full Sprained zeroes Critical on the unit itself, which then blocks every later roll
            // until the stat is raised again.
            if (e.Attacker.GetDebufferAccumulate(BattleProperty.Sprained) == Accumulate.All)
            {
                e.Attacker.Critical = 0;
            }
            if (e.Attacker.Critical > 0 || controller.isForceCritical)
            {
                // isCritical is only assigned inside this branch, so a unit with Critical 0 keeps
                // whatever value the DamageInfo started with, unless critical hits are forced.
                info.isCritical = (UnityEngine.Random.Range(0f, 100f) < e.Attacker.Critical) || controller.isForceCritical;
            }
        }

        protected void ProcessTrick(AttackEventArgs e, DamageInfo info)
        {
            if (e.Attacker.Trick > 0 || controller.isForceTrick)
            {
                if (UnityEngine.Random.Range(0f, 100f) < e.Attacker.Trick || controller.isForceTrick)
                {
                    // One of the four debuffs is picked at random. Its amount is written into the
                    // DamageInfo through its indexer, using 10 when no trick formula was loaded.
                    var trickType = new List<BattleProperty> { BattleProperty.Sealed, BattleProperty.Cramped, BattleProperty.Sprained, BattleProperty.Confused }.Random();
                    info.isTrick = true;
                    info.trickType = trickType;
                    info[trickType] = fmTrickValue?.EvaluateToInt() ?? 10;
                }
            }
        }

        protected void ProcessMana(AttackEventArgs e, DamageInfo info)
        {
            float manaFactor = 1f;
            int manaCost = e.Skill.ManaCost;
            // NeedCounterAttack false marks a counter-attack, which needs 1.5 times the mana,
            // rounded: a cost of 20 becomes 30.
            if (!e.NeedCounterAttack)
            {
                manaCost = Mathf.RoundToInt(manaCost * 1.5f);
            }
            info.manaCost = manaCost;
            int mp = e.Attacker.MP;
            // When MP is short, damage scales with the fraction that can be paid, down to a floor
            // of 0.2, and only the available MP is recorded as the cost. For example, cost 20 with
            // MP 5 gives 0.25, and MP 2 gives 0.1, raised to 0.2.
            if (mp < manaCost)
            {
                manaFactor = (float)mp / manaCost;
                manaFactor = Mathf.Max(manaFactor, 0.2f);
                info.manaCost = mp;
            }
            info.manaFactor = manaFactor;
        }

        /// <summary>
        /// 產生傷害時增加仇恨值
        /// </summary>
        protected void ProcessAggro(DamageInfo info)
        {
            AggroType type = info.skill.AggroTarget;

            // In the Target mode, each damaged unit's AI gains hatred toward the source. In
            // Enemys, every enemy of the source does. In Allys, each unit that is not an enemy of
            // the source gains hatred toward every damaged target, once per damage entry.
            switch (type)
            {
                case AggroType.Target: //仇恨國標單位
                    for (int i = 0; i < info.damage.Count; i++)
                    {
                        (info.damage[i].target.AI as IHatredAI).AddHatred(info.source, info.skill.AggroValue);
                    }
                    break;
                case AggroType.Enemys: //增加所有敵人的仇恨值
                    for (int i = 0; i < controller.Unit.Count; i++)
                    {
                        if (controller.Unit[i].IsEnemy(info.source))
                        {
                            (controller.Unit[i].AI as IHatredAI).AddHatred(info.source, info.skill.AggroValue);
                        }
                    }
                    break;
                case AggroType.Allys: //攻擊隊友
                    for (int i = 0; i < controller.Unit.Count; i++)
                    {
                        if (!controller.Unit[i].IsEnemy(info.source))
                        {
                            for (int j = 0; j < info.damage.Count; j++)
                                (controller.Unit[i].AI as IHatredAI).AddHatred(info.damage[j].target, info.skill.AggroValue);
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Handle
        /// <summary>
        /// 裝備攻擊數值增益
        /// </summary>
        protected void EquipBuff(AttackEventArgs e, bool Add = true)
        {
            // This range test relies on the declared order of HurtType. Every member from TwoSword
            // through BladeSword counts as a two-weapon skill, so the minor-weapon slot is buffed
            // as well.
            var isDoubleWeaponSkill = e.Skill.HurtType >= HurtType.TwoSword && e.Skill.HurtType <= HurtType.BladeSword; //是否為雙手武器技能
            // When the equipment gives no attack for this hurt type, neither adding nor removing
            // happens. The removal path tests the same conditions, so it touches the same slots
            // the add path did.
            if (e.Attacker.GetAttackFromEquip(e.Skill.HurtType) <= 0)
                return;
            if (Add)
            {
                e.Attacker.AddEquipBuff(EquipType.MajorWeapon);
                if (isDoubleWeaponSkill)
                    e.Attacker.AddEquipBuff(EquipType.MinorWeapon);
            }
            else
            {
                e.Attacker.RemoveEquipBuff(EquipType.MajorWeapon);
                if (isDoubleWeaponSkill)
                    e.Attacker.RemoveEquipBuff(EquipType.MinorWeapon);
            }
        }

        protected float GetDebufferValue(BattleUnit unit, BattleProperty prop, FormulaItem formula1, FormulaItem formula2)
        {
            // The result is 0 when the property is not positive, when accumulation is None, or
            // when the chosen formula gives a non-positive value. Half uses formula1, and any
            // higher state uses formula2.
            if (unit[prop] > 0)
            {
                Accumulate accumulate = unit.GetDebufferAccumulate(prop);
                FormulaItem f;
                switch (accumulate)
                {
                    case Accumulate.None:
                        return 0;
                    case Accumulate.Half:
                        f = formula1;
                        break;
                    default:
                        f = formula2;
                        break;
                }
                var value = f.Evaluate();
                if (value > 0)
                {
                    return value;
                }
            }
            return 0;
        }

        protected float GetDebuffDownValue(BattleUnit unit)
        {
            // For the attacker, poison and sprain formulas are added together; CreateDamageInfo
            // negates the sum, turning it into a damage penalty.
            return GetDebufferValue(unit, BattleProperty.Poisoned, fmPoisonedDamageDown1, fmPoisonedDamageDown2)
                    + GetDebufferValue(unit, BattleProperty.Sprained, fmSprainedDamage1, fmSprainedDamage2);
        }

        protected float GetDebuffUpValue(BattleUnit unit)
        {
            // For the target, poison and confusion formulas are added into a fraction that raises
            // damage taken. CreateUnitDamage uses it as attack × (1 + up + attacker penalty): up
            // 0.2 and penalty −0.1 give × 1.1.
            return GetDebufferValue(unit, BattleProperty.Poisoned, fmPoisonedDamageUp1, fmPoisonedDamageUp2)
                    + GetDebufferValue(unit, BattleProperty.Confused, fmConfusedDamage1, fmConfusedDamage2);
        }
        #endregion

        #region Damage Create
        /// <summary>
        /// 角色造成傷害計算
        /// </summary>
        /// <param name="info">傷害資訊</param>
        /// <param name="unit">被攻擊者</param>
        /// <param name="attackPoisonedValue">中毒傷害</param>
        protected Damage CreateUnitDamage(DamageInfo info, BattleUnit unit, float attackPoisonedValue)
        {
            Damage damage = new Damage(unit);

            // A forced dodge returns before any formula runs, leaving the damage value at its
            // default and no counter check made.
            if (controller.isForceDodge)
            {
                damage.isDodge = true;
                return damage;
            }

            Formula.SharedScript.ApplyBattleUnitProperties(unit, "T");
            Vector3 dir = unit.Position - info.source.Position;
            float distance = unit.Position.HorizontalDistance(info.source.Position);
            // Distance is mapped onto the skill's [MinRange, Range] and clamped to [0, 1]. Median
            // then peaks at the middle of the range. With MinRange 1 and Range 5, distance 3 gives
            // 0.5 and Median 1, while distance 5 gives 1 and Median 0.
            float centerDistance = Mathf.Clamp01(Mathf.InverseLerp(info.skill.Selector.MinRange, info.skill.Selector.Range, distance));
            float targetOrientationFactor = 1 - Mathf.Abs(centerDistance - 0.5f) * 2;

            Formula.SharedScript.Globals.Set("Distance", DynValue.NewNumber(distance));
            Formula.SharedScript.Globals.Set("Median", DynValue.NewNumber(targetOrientationFactor));

            //AttackTypeGap（攻防類型差距）公式，輸出-100到+100之間的值
            //攻擊類型 >= 防守類型 為正值
            //攻擊類型 < 防守類型 為負值
            //攻擊類型 << 八卦領域類型 之類的類型差距最高
            //攻擊類型 == 防守類型/攻擊類型 >> 防守類型 攻防類型相同，或者攻擊類型相剋防守類型，為0
            //防守類型 >> 攻擊類型 類型差距最低
            float hurtGap = Helper.GetHurtTypeGap(info.source, unit, info.skill.HurtType);
            Formula.SharedScript.Globals.Set("HurtGap", DynValue.NewNumber(hurtGap));

            //#NeigongGap（內功）公式
            //值為攻擊方-防守方的數值差距
            int neigongGap = info.source.Neigong - unit.Neigong;
            Formula.SharedScript.Globals.Set("NeigongGap", DynValue.NewNumber(neigongGap));

            //玩家攻击=#SkillDamage * (1 + 攻击加成总百分比和) # 最大技能攻击
            float attack = (info.skill.AttackFormula ?? fmAttack).Evaluate();
            attack *= 1 + info.source[BattleProperty.AttackFactor] * 0.01f;

            //傷害減免（武學對裝備的傷害削減）
            float v = Mathf.Max(1 - (unit.Buffer.GetBattleProperty(BattleProperty.DamageReduceFactor) + unit[BattleProperty.DamageReduceFactor]) * 0.01f, 0.01f);
            //傷害值 -= 傷害值 * 增幅百分比
            attack *= v;

            //Debufferで増すダメージ
            float debuffValue_Up = GetDebuffUpValue(unit);
            attack *= 1 + (debuffValue_Up + attackPoisonedValue);

            //内力で与えるダメージ
            attack *= info.manaFactor;

            //Critしたら
            if (info.isCritical)
            {
                // The formula value is a percentage, and 1.5 is used when no formula was loaded.
                // The attacker's CriticalDamageFactor is added on top: no formula and a factor of
                // 20 give × 1.7.
                float criticalValue = fmCriticalValue?.Evaluate() * 0.01f ?? 1.5f;

                //攻撃側の特殊効果％
                criticalValue += info.source.Buffer.GetBattleProperty(BattleProperty.CriticalDamageFactor) * 0.01f;

                attack *= criticalValue;
            }

            // Full Confusion zeroes the target's Release stat on the unit itself, before the
            // release roll below reads it.
            if (unit.GetDebufferAccumulate(BattleProperty.Confused) == Accumulate.All)
            {
                unit.Release = 0;
            }

            //卸力判定（减少傷害）
            if (controller.isForceRelease || (unit.Release > 0 && UnityEngine.Random.Range(0f, 100f) < unit.Release))
            {
                // A forced release always uses 0.75, whatever the formula gives. The amount taken
                // off is floored into damage.release: 200 becomes 150, with a release of 50. It is
                // measured before the orientation, defence and difficulty steps.
                float releaseValue = fmReleaseValue?.Evaluate() * 0.01f ?? 0.75f;
                float tmp = attack;

                if (controller.isForceRelease)
                    releaseValue = 0.75f;
                //残り75%に削減
                attack *= releaseValue;
                damage.release = Mathf.FloorToInt(tmp - attack);
            }

            //原為受到反击
            if (!info.isCounterAttack)
            {
                // Only a normal attack can trigger a counter. A counter-attack is instead scaled
                // by the counter formula percentage, with a factor of 1 when no formula was
                // loaded.
                var hasCounterSkill = CanCounterAttack(unit, info.source);
                damage.isCounterAttack = hasCounterSkill != null;
                damage.counterAttackSkill = hasCounterSkill;
            }
            else
            {
                //反击カウンターダメージ
                float counterValue = fmCounterValue?.Evaluate() * 0.01f ?? 1;
                attack *= counterValue;
            }

            //防御
            //向きによるダメージ
            ProcessTargetOrientation(dir, damage, ref attack);

            //DEF
            float DEF = 1 - unit.GetDefence() * 0.01f;

            attack *= DEF;

            // The difficulty factor follows the target's side: player and companion targets use
            // the player factor, and all others use the enemy factor. The value is rounded up and
            // never drops below 1.
            damage.value = Mathf.Max(Mathf.CeilToInt(attack * (damage.target.UnitParty == Party.Companion || damage.target.UnitParty == Party.Player ? controller.playerDifficultyFactor : controller.enemyDifficultyFactor)), 1);

            return damage;
        }

        /// <summary>
        /// 判斷反擊技能
        /// </summary>
        /// <param name="unit">反擊者</param>
        /// <param name="source">攻擊者</param>
        protected ISkillNode CanCounterAttack(BattleUnit unit, BattleUnit source)
        {
            // The checks run in order: skills exist, sight, counter skill choice, weapon fit,
            // range, then the chance roll. A forced counter only skips the final roll and the daze
            // block, not the earlier checks.
            if (!unit.Skills.HasData())
                return null;
            //敵人不在角色視野內
            if (!controller.CanSeen(unit, source))
            {
                Logger.Log($"{unit} 看不到 {source}");
                return null;
            }

            SkillNodeItem counter;
            // Player units always use their assigned counter skill. Other units pick one at random
            // among the skills flagged IsCounter.
            if (unit.UnitParty == Party.Player)
                counter = unit.CounterAttackSkill;
            else
                counter = unit.Skills.FindAll(s => s.IsCounter).Random();

            if (counter == null)
            {
                Logger.Log($"{unit} 沒有反擊技可使用");
                return null;
            }

            //武器得傷害類並非反擊（遠隔是遠隔，近身是近身，裝備要配合）
            if (!unit.WeaponCheck(counter.HurtType))
            {
                Logger.Log($"{unit}沒有適合的傷害可以反擊");
                return null;
            }

            //範圍不對可以
            if (!counter.Selector.RangeCast(unit, source))
            {
                Logger.Log($"{counter} 打不到 {source} ");
                return null;
            }

            //昏亂無法反擊
            bool dazed = false;

            // Daze only blocks countering at full accumulation; at lower levels the CounterAttack
            // chance still applies.
            if (unit.Dazed > 0)
                dazed = unit.GetDebufferAccumulate(unit.Dazed) == Accumulate.All;

            if (controller.isForceCounterAttack || (unit.CounterAttack > 0 && UnityEngine.Random.Range(0f, 100f) < unit.CounterAttack && !dazed))
            {
                return counter;
            }
            return null;
        }

        /// <summary>
        /// 依受擊者朝向調整傷害
        /// </summary>
        protected void ProcessTargetOrientation(Vector3 dir, Damage damage, ref float value)
        {
            // dir points from the attacker to the target. An angle of 45 degrees or less between
            // the target's facing and dir means the target faces away from the attacker, which is
            // a back hit at × 1.5. Up to 135 degrees counts as a side hit at × 1.25, and beyond
            // that as a front hit with no change.
            float h = Vector3.Angle(damage.target.Object.transform.forward, dir);
            if (h <= 45)
            {
                value *= 1.5f;
                damage.direction = DamageDirection.Back;
            }
            else if (h <= 135)
            {
                value *= 1.25f;
                damage.direction = DamageDirection.Side;
            }
            else
            {
                damage.direction = DamageDirection.Front;
            }
        }
        #endregion

        #region Animation

        /// <summary>
        /// The returned value is how long the caller should still wait after the last hit. The
        /// length of the loaded clip replaces the passed length, and the passed length is kept when
        /// no clip is loaded.
        /// </summary>
        protected virtual async Task<float> ProcessAnimation(string animationName, DamageInfo damageInfo, float attackAnimationLength = 0)
        {

            //動畫特效
            var animationTrack = PlaySkillAnimation(damageInfo.source.Owner, animationName);
            //設定攻擊動畫秒數
            if (animationTrack)
                attackAnimationLength = animationTrack.length;


            if (animationName.IsNullOrEmpty())
                return attackAnimationLength;

            // Hit timing comes from BattleAttackEventNode entries in the named event track.
            // Without a track or such nodes, no target reaction is triggered.
            var eventTrack = Fenratro.Animation.AnimatorEventPlayer.GetEventTrackByName(animationName); //抓出該動畫裡面的特效事件
            if (eventTrack == null)
                return attackAnimationLength;
            var releaseAttackList = from e in eventTrack.EventList
                                    where e is Animation.BattleAttackEventNode
                                    select (e as Animation.BattleAttackEventNode);

            //檢查動畫事件是否正確
            var batAttackNode = releaseAttackList.ToList();

            //中斷攻擊次數是否錯誤（被攻擊與攻擊特效顯示次數會不同）
            if (batAttackNode.Count == 0)
            {
                Logger.LogError($"動畫 {animationName} 的特效找不到攻擊點 !!");
                return attackAnimationLength;
            }

            //中断次数为1的场合（當衝鋒後，將攻擊整體移動）
            else if (batAttackNode.Count == 1)
            {
                // With one hit point, each target dodges, takes a critical hurt, or takes a normal
                // hurt at that moment and is pushed. The return value is the longer of the slowest
                // reaction and the time left in the clip after the hit.
                await batAttackNode[0].time;

                float maxAttackDelay = 0;

                foreach (var target in damageInfo.damage)
                {
                    //動畫參數是由AnimationComponent卡住
                    var targetAnimator = target.target.Owner.GetComponent<Features.BattleAnimationComponent>();

                    if (target.isDodge)
                    {
                        targetAnimator.Dodge = true;
                        maxAttackDelay = Mathf.Max(maxAttackDelay, targetAnimator[Features.BattleAnimationComponent.State.Dodge].length);
                    }
                    else if (damageInfo.isCritical)
                    {
                        targetAnimator.CritHurt = true;
                        maxAttackDelay = Mathf.Max(maxAttackDelay, targetAnimator[Features.BattleAnimationComponent.State.CritHurt].length);
                    }
                    else
                    {
                        targetAnimator.Hurt = true;
                        maxAttackDelay = Mathf.Max(maxAttackDelay, targetAnimator[Features.BattleAnimationComponent.State.Hurt].length);
                    }

                    Pushing(damageInfo, target.target);
                }

                return Mathf.Max(maxAttackDelay, attackAnimationLength - batAttackNode[0].time);
            }

            //依照動畫時間判斷攻擊
            await batAttackNode[0].time;

            foreach (var target in damageInfo.damage)
            {
                //動畫參數是由AnimationComponent卡住
                var targetAnimator = target.target.Owner.GetComponent<Features.BattleAnimationComponent>();

                if (target.isDodge) targetAnimator.Dodge = true;
                else targetAnimator.Hurt = true;
            }

            // With exactly two hit points this loop does not run, and the final wait is simply the
            // gap between the two.
            for (int i = 1; i < batAttackNode.Count - 1; i++)
            {
                await (batAttackNode[i].time - batAttackNode[i - 1].time);

                foreach (var target in damageInfo.damage)
                {
                    //動畫參數是由AnimationComponent卡住
                    var targetAnimator = target.target.Owner.GetComponent<Features.BattleAnimationComponent>();

                    if (!target.isDodge) targetAnimator.Hurt = true;
                }
            }

            await (batAttackNode[batAttackNode.Count - 1].time - batAttackNode[batAttackNode.Count - 2].time);

            float maxDelay = 0;

            // Targets that dodged are neither pushed nor counted in maxDelay on this path.
            foreach (var target in damageInfo.damage)
            {
                var targetAnimator = target.target.Owner.GetComponent<Features.BattleAnimationComponent>();

                if (!target.isDodge)
                {
                    if (damageInfo.isCritical)
                    {
                        targetAnimator.CritHurt = true;
                        maxDelay = Mathf.Max(maxDelay, targetAnimator[Features.BattleAnimationComponent.State.CritHurt].length);
                    }
                    else
                    {
                        targetAnimator.Hurt = true;
                        maxDelay = Mathf.Max(maxDelay, targetAnimator[Features.BattleAnimationComponent.State.Hurt].length);
                    }

                    Pushing(damageInfo, target.target);
                }
            }

            return Mathf.Max(maxDelay, attackAnimationLength - batAttackNode[batAttackNode.Count - 1].time);
        }

        protected AnimationClip PlaySkillAnimation(Artemis e, string animationName)
        {
            if (animationName.IsNullOrEmpty())
                return null;

            var anime = e.GetComponent<Features.BattleAnimationComponent>();
            if (anime == null)
                return null;
            // The loaded clip replaces whatever clip sits in the component's Skill state slot
            // before the Skill flag starts it. The return is null when the name is empty, the
            // component is missing, or no clip is found at the NPC animation path.
            var state = Features.BattleAnimationComponent.State.Skill.ToString();
            var clip = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + animationName + ".anim");
            if (clip == null)
                return null;
            anime[state] = clip;
            anime.Skill = true;
            return clip;
        }
        #endregion

        #region HumanMove
        /// <summary>
        /// 由圓心至圓邊長度
        /// </summary>
        private float ClampMagnitudeByCircle(Vector3 start, Vector3 end, Vector3 center, float radius)
        {
            // rv = sqrt(radius² − |edge − center|²) and va = sqrt(|start − center|² − |edge −
            // center|²). The sign of distanceToEdge picks their sum or difference. For example,
            // radius 5, edge 3 from the center and start 5 from it give rv 4 and va 4, so the
            // result is 8 or 0.
            Vector3 edge = center.ToEdge(start, end, out var distanceToEdge);
            float vedgesqr = Vector3.SqrMagnitude(edge - center);
            float rv = Mathf.Sqrt(Mathf.Pow(radius, 2) - vedgesqr);
            float va = Mathf.Sqrt(Vector3.SqrMagnitude(start - center) - vedgesqr);
            if (distanceToEdge >= 0)
            {
                return rv + va;
            }
            else
            {
                return rv - va;
            }
        }
        /// <summary>
        /// 延遲後將攻擊者移至指定位置並面向目標
        /// </summary>
        protected async void Blink(float time, BattleUnit attacker, BattleUnit target, Vector3 position)
        {
            // This method is async void, so the caller continues at this await and cannot wait for
            // the move. The attacker is placed and turned toward the target only once the delay
            // ends.
            await time;

            attacker.Object.transform.position = position;
            attacker.FaceTo(target);
        }
        #endregion
    }
}
