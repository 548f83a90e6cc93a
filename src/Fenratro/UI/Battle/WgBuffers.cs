/*
 * Builds the row of status icons for one battle unit. Each debuff property with an accumulated
 * level and each visible buff item gets a WgBufferCell cloned from a template. Selecting a cell
 * raises UpdateTip with texts looked up through Data, and deselecting it raises HideTip. SetUnit
 * rebuilds the whole row, while UnitYichangValue and CreateWgBuffer add single cells, using the
 * cell name (property name or buff id) as the key in list. Data and both callbacks must be
 * assigned by the owner. The callbacks are cleared on disable and on destroy, after HideTip is
 * invoked once so an open tip closes.
 */
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Fenratro.Battle;
using Fenratro.Data;

namespace Fenratro.UI.Battle
{
    public class WgBuffers : UIWidget
    {
        /// <summary>
        /// Source of localized strings and formula items, read without a null check by the select
        /// handlers and by GetYichangMessage, so it must be set before any cell is selected.
        /// </summary>
        public IDataProvider Data { private get; set; }

        /// <summary>
        /// Template cloned by Create; each clone is activated, so the template itself can stay
        /// inactive.
        /// </summary>
        [SerializeField]
        private WgBufferCell cell;

        /// <summary>
        /// Live cells in creation order; their names are the keys for RemoveListItemById and for
        /// the duplicate check in CreateWgBuffer.
        /// </summary>
        private List<WgBufferCell> list;

        /// <summary>
        /// Arguments are anchor, title, (value label, amount), message and turn text, the same
        /// shape as WgBufferTip.ShowTip.
        /// </summary>
        public Action<RectTransform, string, (string, int), string, string> UpdateTip;
        public Action HideTip;

        /// <summary>
        /// Indexed by the BattleProperty value minus 400 in UnitYichangValue.
        /// </summary>
        public List<Sprite> spriteList;

        protected override void Awake()
        {
            base.Awake();
            // list exists only after Awake, so SetUnit and the other builders must not run before
            // it.
            list = new List<WgBufferCell>();
        }

        protected override void OnDestroy()
        {
            // After this the owner has to assign UpdateTip and HideTip again if the widget is
            // reused.
            HideTip?.Invoke();
            UpdateTip = null;
            HideTip = null;
        }

        protected override void OnDisable()
        {
            HideTip?.Invoke();
            UpdateTip = null;
            HideTip = null;
        }

        /// <summary>
        /// Rebuilds the row from scratch. It detaches and destroys every existing cell, adds one
        /// cell per debuff property whose level is above None, then adds one cell per buff whose
        /// LuaItem is a BufferItem; CreateWgBuffer further keeps only visible ones.
        /// </summary>
        public async void SetUnit(BattleUnit unit)
        {
            foreach (var item in list)
            {
                item.DeselectEvent.RemoveAllListeners();
                item.SelectEvent.RemoveAllListeners();
                item.gameObject.DestoryImmediate();
            }

            list.Clear();

            // Steps through the enum numerically from Injured to CounterAttack inclusive; each
            // call replaces or drops that property's cell.
            for (var idx = BattleProperty.Injured; idx <= BattleProperty.CounterAttack; idx++)
            {
                UnitYichangValue(unit, idx);
            }

            foreach (var item in unit.Buffer.Values)
            {
                if (item.LuaItem is BufferItem)
                {
                    // CreateWgBuffer is not awaited and first switches to the main thread, so buff
                    // cells can appear after this method and the layout call below have finished.
                    CreateWgBuffer(item.Id, item);
                }
            }
            // Forces the HorizontalLayoutGroup on this object to position the children immediately
            // instead of at the next layout pass.
            GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();
        }

        /// <summary>
        /// Replaces the cell for one debuff property. The old cell with the property's name is
        /// removed first, then unit[property] is mapped to an Accumulate level, and a new cell is
        /// created only above None. Calling it for a cleared property therefore just removes its
        /// icon.
        /// </summary>
        public void UnitYichangValue(BattleUnit unit, BattleProperty property)
        {
            RemoveListItemById(property.ToString());
            int value = unit[property];
            Accumulate p = unit.GetDebufferAccumulate(value);
            if (p > Accumulate.None)
            {
                // The sprite index is the property's numeric value minus 400, e.g. a property
                // numbered 403 uses spriteList[3]; property cells always show 0 as their counter.
                var cell = Create(property.ToString(), spriteList[(int)property - 400], 0);
                cell.name = property.ToString();
                // value and p are captured now, so the tip shows the amount and level from this
                // call, while GetYichangMessage reads the unit's fields again at selection time.
                cell.SelectEvent.AddListener(() =>
                {
                    string tipValue = Data.GetString("value");
                    string tipName = Data.GetString("CharacterProperty" + ((int)property).ToString());
                    // Title is the property's localized name and the value label is that name
                    // followed by the "value" string; property tips pass an empty turn text.
                    UpdateTip?.Invoke(cell.GetComponent<RectTransform>(), tipName, (tipName + tipValue, value), GetYichangMessage(unit, property, p), string.Empty);
                });
            }
        }

        /// <summary>
        /// Composes the tip body for one property from formula items whose keys end with the level
        /// as an integer, e.g. Injured at level 2 reads "fm_injured2". A property with no branch
        /// below yields an empty string.
        /// </summary>
        private string GetYichangMessage(BattleUnit unit, BattleProperty p, Accumulate accumulate)
        {
            var result = string.Empty;
            int tips = (int)accumulate;
            string turn_loss_hp = Data.GetString("TipTurnLossHp");
            string turn_loss_ap = Data.GetString("TipTurnLossAp");
            string attack_fall = Data.GetString("TipAttackFall");
            string increased_damage = Data.GetString("TipIncreasedDamage");
            // Adds a TipBan line and a TipZero line, both formatted with the banned property's
            // name, only when the level is Accumulate.All; any other level adds nothing.
            string BanString(Accumulate dp, BattleProperty bantype)
            {
                if (dp != Accumulate.All)
                {
                    return string.Empty;
                }
                string tipBan = Data.GetString("TipBan");
                string banName = Data.GetString("CharacterProperty" + ((int)bantype).ToString());
                string tipZero = Data.GetString("TipZero");
                return "\n" + string.Format(tipBan, banName) + "\n" + string.Format(tipZero, banName);
            }
            if (p == Fenratro.Battle.BattleProperty.Poisoned)
            {
                var turn_loss_mp = Data.GetString("TipTurnLossMp");
                // With ?. a missing formula item leaves the number null, and string.Format prints
                // a null argument as an empty slot.
                int? mp = Data.Get<FormulaItem>("fm_poisoned_mploss_begin" + tips)?.EvaluateToInt(("Poisoned", unit.Poisoned), ("MaxMP", unit.MaxMP));
                // The same percentage (formula result times 100) feeds both the attack-fall and
                // the increased-damage lines.
                float? percent = Data.Get<FormulaItem>("fm_poisoned_damagedown" + tips)?.Evaluate(("Poisoned", unit.Poisoned)) * 100;
                int? hp = Data.Get<FormulaItem>("fm_poisoned_aploss_begin" + tips)?.EvaluateToInt(("Poisoned", unit.Poisoned), ("MaxHP", unit.MaxHP));
                var s1 = string.Format(turn_loss_mp, mp);
                var s2 = string.Format(turn_loss_ap, hp);
                var s3 = string.Format(attack_fall, percent);
                var s4 = string.Format(increased_damage, percent);
                return result += s1 + "\n" + s2 + "\n" + s3 + "\n" + s4;
            }
            if (p == Fenratro.Battle.BattleProperty.Injured)
            {
                string attack_loss_hp = Data.GetString("TipAttackLossHp");
                int? hp = Data.Get<FormulaItem>("fm_injured" + tips)?.EvaluateToInt(("Injured", unit.Injured), ("MaxHP", unit.MaxHP));
                return string.Format(attack_loss_hp, hp);
            }
            if (p == Fenratro.Battle.BattleProperty.Wounded)
            {
                int? hp = Data.Get<FormulaItem>("fm_wounded_hploss_begin" + tips)?.EvaluateToInt(("Wounded", unit.Wounded), ("MaxHP", unit.MaxHP));
                return string.Format(turn_loss_hp, hp);
            }
            if (p == Fenratro.Battle.BattleProperty.Sealed)
            {
                int? hp = Data.Get<FormulaItem>("fm_sealed_aploss_begin" + tips)?.EvaluateToInt(("Sealed", unit.Sealed));
                string tmp = string.Format(turn_loss_ap, hp);
                // TipSealed is formatted with the unit's MaxAP and placed above the AP loss line.
                return string.Format(Data.GetString("TipSealed"), unit.MaxAP) + "\n" + tmp;
            }
            if (p == Fenratro.Battle.BattleProperty.Sprained)
            {
                float? percent = Data.Get<FormulaItem>("fm_sprained_damage" + tips)?.Evaluate(("Sprained", unit.Sprained)) * 100;
                string a = string.Format(attack_fall, percent);
                string b = BanString(accumulate, BattleProperty.Critical);
                return a + b;
            }
            if (p == Fenratro.Battle.BattleProperty.Confused)
            {
                float? percent = Data.Get<FormulaItem>("fm_confused_damage" + tips)?.Evaluate(("TConfused", unit.Confused)) * 100;
                string a = string.Format(increased_damage, percent);
                string b = BanString(accumulate, BattleProperty.Release);
                return a + b;
            }
            if (p == Fenratro.Battle.BattleProperty.Cramped)
            {
                string tipCramped = Data.GetString("TipCramped");
                // Cramped reads a single formula whatever the level; only its ban line depends on
                // the level.
                float percent = Data.Get<FormulaItem>("fm_cramped").Evaluate(("Cramped", unit.Cramped)) * 100;
                tipCramped = string.Format(tipCramped, percent);
                return tipCramped + BanString(accumulate, BattleProperty.Combo);
            }
            if (p == Fenratro.Battle.BattleProperty.Frozen)
            {
                int? hp = Data.Get<FormulaItem>("fm_frozen_aploss_begin" + tips)?.EvaluateToInt(("Frozen", unit.Frozen));
                string s0 = string.Format(turn_loss_ap, hp);
                var tipFrozen = Data.GetString("TipFrozen");
                var attackUp = Data.GetString("CharacterProperty" + ((int)BattleProperty.Attack).ToString());
                // TipFrozen is formatted twice with the Frozen amount, once with the Attack name
                // and once with the MATK name.
                var s1 = string.Format(tipFrozen, attackUp, unit.Frozen);
                var magicUp = Data.GetString("CharacterProperty" + ((int)BattleProperty.MATK).ToString());
                var s2 = string.Format(tipFrozen, magicUp, unit.Frozen);
                return s0 + "\n" + s1 + "\n" + s2;
            }
            if (p == Fenratro.Battle.BattleProperty.Dazed)
            {
                // Dazed chooses its formula from the unit's own Dazed level (fm_dazed_begin2 at
                // All, otherwise fm_dazed_begin1) instead of appending the level number.
                var fm = unit.GetDebufferAccumulate(BattleProperty.Dazed) == Accumulate.All ? Data.Get<FormulaItem>("fm_dazed_begin2") : Data.Get<FormulaItem>("fm_dazed_begin1");
                int? hp = fm?.EvaluateToInt(("Dazed", unit.Dazed));
                string s1 = string.Format(Data.GetString("TipDazed"), hp);
                string s2 = BanString(accumulate, BattleProperty.CounterAttack);
                return s1 + s2;
            }
            return result;
        }

        /// <summary>
        /// Clones the template under this transform with the given key, counter and icon, and wires
        /// deselect to HideTip; callers add their own select handler.
        /// </summary>
        private WgBufferCell Create(string id, Sprite icon, int value)
        {
            WgBufferCell instance = UnityEngine.Object.Instantiate(cell);
            instance.name = id;
            instance.gameObject.SetActive(true);
            instance.TextValue = value;
            instance.SetImage(icon);
            instance.transform.SetParent(transform);
            // SetParent keeps the world scale by default, so the local scale is reset to one to
            // match the row.
            instance.transform.localScale = Vector3.one;
            instance.DeselectEvent.AddListener(() => HideTip?.Invoke());
            list.Add(instance);
            return instance;
        }

        /// <summary>
        /// Removes the first cell whose name equals id and does nothing when none matches.
        /// </summary>
        public void RemoveListItemById(string id)
        {
            int index;
            if ((index = list.FindIndex((WgBufferCell obj) => obj.name.Equals(id))) != -1)
            {
                var item = list[index];
                item.DeselectEvent.RemoveAllListeners();
                item.SelectEvent.RemoveAllListeners();
                item.gameObject.DestoryImmediate();
                list.RemoveAt(index);
            }
        }

        /// <summary>
        /// Adds a cell for a visible buff unless a cell with the same id already exists; the
        /// duplicate check runs after the switch to the main thread.
        /// </summary>
        public async void CreateWgBuffer(string id, BattleBuffer b)
        {
            if (b.LuaItem is BufferItem buffer && buffer.Visible)
            {
                await AsyncTools.ToMainThread();
                if (list.FindIndex(wg => wg.name.Equals(id)) > -1)
                {
                    return;
                }
                var cell = Create(id, buffer.Icon, b.Count);
                cell.name = id;
                cell.SelectEvent.AddListener(() =>
                {
                    // The (empty, -1) pair hides WgBufferTip's amount row; b.Count is read at
                    // selection time, so the turn text can differ from the count shown on the
                    // cell, and it is empty when Count is zero or less.
                    UpdateTip?.Invoke(cell.GetComponent<RectTransform>(),
                                      buffer.Name,
                                      (string.Empty, -1),
                                      buffer.Desc,
                                      b.Count > 0 ? b.Count.ToString() : string.Empty);
                });
            }
        }
    }
}
