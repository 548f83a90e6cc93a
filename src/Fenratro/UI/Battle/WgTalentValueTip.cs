/*
 * Fills a four-row tooltip for one talent property of a battle unit and anchors it to a target.
 * Awake replaces the key fields with their looked-up string templates, and Start hides the tip.
 * ShowTip then writes the property name, the unit's percentage value, an effect line and two
 * formatted lines before showing the tip. The cells list needs at least four entries.
 */
using Fenratro.Battle;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgTalentValueTip : WgTip
    {
        private string rate = string.Empty;

        /// <summary>
        /// This holds a string table key until Awake replaces it with the looked-up text. ShowTip
        /// uses that text as a format string, with {0} as the rate label and {1} as a value.
        /// </summary>
        private string begin = "BeginUnitTalent";

        private string damage = "AfterDamageTalent";

        protected override void Awake()
        {
            base.Awake();
            rate = StringTable("rate");
            begin = StringTable(begin);
            damage = StringTable(damage);
        }

        protected override void Start()
        {
            base.Start();
            gameObject.SetActive(false);
        }

        public void ShowTip(RectTransform target, BattleProperty property, BattleUnit unit)
        {
            string str = StringTable(property.ToString());
            cells[0].Text_1 = str;
            cells[1].Text_1 = str + rate;
            cells[1].Text_2 = unit[property].ToString() + "%";
            cells[2].Text_1 = GetTalentEffectString(property, unit, out int valueRecover, out int damageRecover);
            cells[3].Text_1 = string.Format(begin, cells[1].Text_1, valueRecover);
            cells[3].Text_2 = string.Format(damage, cells[1].Text_1, damageRecover);
            this.target = target;
            Show();
        }


        private string GetTalentEffectString(BattleProperty property, BattleUnit unit, out int recoverValue, out int damageRecover)
        {
            string str = string.Empty;
            string template = StringTable(property.ToString() + "Effect");
            // The other values sit at fixed enum offsets from the property: +5 and +15 go back to
            // the caller, and +10 is the cost placed in the effect text.
            recoverValue = unit[property + 5];
            damageRecover = unit[property + 15];
            
            int cost = unit[property + 10];
            // Properties outside these cases give an empty effect line. CounterAttack is also
            // empty when the unit has no counter skill.
            switch (property)
            {
                case BattleProperty.Critical:
                case BattleProperty.Release:
                case BattleProperty.Combo:
                case BattleProperty.Trick:
                    str = string.Format(template, cost);
                    break;
                case BattleProperty.CounterAttack:
                    str = unit.CounterAttackSkill == null ? string.Empty : string.Format(template, unit.CounterAttackSkill.Name);
                    break;
            }
            return str.Replace("<br>", "\n");
        }
    }
}
