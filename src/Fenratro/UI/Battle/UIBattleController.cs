/*
 * Connects a BattleController to the battle UI. The constructor subscribes to the controller's
 * turn, unit, queue and message delegates, and the class re-raises them as its own events for the
 * views. When the shown unit changes, it moves its PropertyChanged and equipment ValueChanged
 * subscriptions to the new unit. It then pushes the starting state of the bars, weight, inventory
 * tab, equipment slots and skill shortcut cells. View callbacks check AP against useItemAp, change
 * the unit and the player inventory, and call CheckAP, which raises FinishAp when AP reaches zero.
 * Most methods read _unit, so they expect OnUnitChange to have run first.
 */
using Artemis;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.UI.Skill;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using static Fenratro.UI.Skill.WgLearnedSkillController;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// Receives battle messages and billboards both through the IEventListener overloads and
    /// through the controller's PrintMessage delegate. All output leaves through the events
    /// declared at the end of the class.
    /// </summary>
    internal class UIBattleController : IEventListener<BattleMessageArgs>,
        IEventListener<BattleBillboardMessageArgs>
    {
        /// <summary>
        /// Unit the UI currently shows. Only OnUnitChange sets it, and it is null until then.
        /// </summary>
        private BattleUnit _unit;
        private BattleController battleController;

        public StringTableController StringTable { get; private set; }

        /// <summary>
        /// Fill fraction of a bar (0.25 is a quarter) at or below which OnBarValueChange asks for
        /// the bar animation.
        /// </summary>
        private float doAnimationValue = 0.25f;

        private Vector3 indicatorPos;

        /// <summary>
        /// Battle log lines in arrival order. UpdateMessage receives the count, and
        /// UpdateMessageCell reads lines back by index.
        /// </summary>
        public List<string> messages = new List<string>();

        /// <summary>
        /// AP cost of the current inventory action, chosen by inventType: the unit's UseItemAP for
        /// tab 0 and ChangeWeaponAP for any other tab. OnTableChange and OnUnitChange recompute it.
        /// </summary>
        private int useItemAp;

        /// <summary>
        /// Number of shortcut cells SetSkills fills when the unit's Shortcut list is empty.
        /// </summary>
        private int SkillCount { get; set; }

        private const string SlowFirst = "1_TalentNode000";

        /// <summary>
        /// Index of the selected inventory tab as passed to OnTableChange. It starts at 0.
        /// </summary>
        private int inventType;

        /// <summary>
        /// One cached handler per slot, so the same delegate instance is attached and later
        /// removed. A new lambda on each call would not match on unsubscribe.
        /// </summary>
        private readonly Dictionary<EquipType, PropertyChangedEventHandler> equipHandlers = new Dictionary<EquipType, PropertyChangedEventHandler>();

        /// <summary>
        /// Item each slot's durability handler is currently attached to, so Equip_ValueChanged
        /// detaches from the right object.
        /// </summary>
        private readonly Dictionary<EquipType, InventoryEx> subscribedEquips = new Dictionary<EquipType, InventoryEx>();

        private PropertyChangedEventHandler GetEquipHandler(EquipType type)
        {
            // Creates the handler for a slot on first request and returns that same instance
            // afterwards.
            if (!equipHandlers.TryGetValue(type, out var handler))
            {
                handler = (obj, e) => WeaponPropertyChange(type, obj, e);
                equipHandlers[type] = handler;
            }
            return handler;
        }

        public UIBattleController(BattleController controller)
        {
            StringTable = new StringTableController();

            battleController = controller;

            // These subscriptions are mirrored one for one in the finalizer.
            battleController.TurnChange += this.TurnChange;
            battleController.UnitChange += this.OnUnitChange;
            battleController.UnitRemove += this.OnUnitRemove;
            battleController.UnitAdd += this.OnUnitAdd;
            battleController.ChangeQueueIndex += this.OnChangeQueueIndex;
            battleController.PrintMessage += this.OnPrintMessage;
            // Cell count used by SetSkills when the unit has no shortcut bindings.
            SkillCount = GameConfig.MaxSkillShortcutCount;
        }

        /// <summary>
        /// Removes the same controller handlers the constructor added, then detaches from the
        /// current unit.
        /// </summary>
        ~UIBattleController()
        {
            battleController.TurnChange -= this.TurnChange;
            battleController.UnitChange -= this.OnUnitChange;
            battleController.UnitRemove -= this.OnUnitRemove;
            battleController.UnitAdd -= this.OnUnitAdd;
            battleController.ChangeQueueIndex -= this.OnChangeQueueIndex;
            battleController.PrintMessage -= this.OnPrintMessage;
            UnitRemoveEvent();
        }

        /// <summary>
        /// The message type is dropped, so every printed message goes to the log in the same way.
        /// </summary>
        private void OnPrintMessage(MessageType type, string message)
        {
            OnBattleMessage(message);
        }

        #region View:BattleManagerView

        public void OnFinishDraw()
        {
            battleController.FinishBattle(BattleResult.Draw);
        }

        #endregion View:BattleManagerView

        #region View:MessageView

        public void OnBattleMessage(string str)
        {
            messages.Add(str);
            // Only the new count is passed. The view fetches the text through UpdateMessageCell.
            UpdateMessage?.Invoke(messages.Count);
        }

        #endregion View:MessageView

        #region View:InventoryView

        /// <summary>
        /// Consumes an inventory item dragged onto the unit. If AP covers useItemAp, it adds each
        /// nonzero item property to battleController.Current and runs the item's Action for the
        /// unit's owner. It then removes the item from the player inventory and charges the AP.
        /// Every access casts item.Item to NormalInventoryItem.
        /// </summary>
        public void OnDragUse(InventoryEx item)
        {
            if (_unit.AP < useItemAp)
            {
                ShowDialog("MsgAPNotEnough");
                return;
            }

            if (((NormalInventoryItem)item.Item).Property.HasData())
            {
                foreach (var prop in ((NormalInventoryItem)item.Item).Property)
                {
                    if (prop.Value != 0)
                    {
                        // Each property key is mapped to a battle property. For example, a value
                        // of 20 adds 20 to that stat on Current.
                        battleController.Current[prop.Key.ToBattleProperty()] += prop.Value;
                    }
                }
            }

            // The owner Entity is set as a variable before GetValue, and the variables are cleared
            // afterwards, so the Action keeps no unit reference between uses.
            if (((NormalInventoryItem)item.Item).Action != null)
            {
                ((NormalInventoryItem)item.Item).Action
                    .AddVariableIfNotFound<Entity>().SetValue(_unit.Owner);
                ((NormalInventoryItem)item.Item).Action?.GetValue();
                ((NormalInventoryItem)item.Item).Action.Variables.Clear();
            }

            // The item is removed here regardless of IsRemove, unlike OnNormalItemUse.
            Game.PlayData.PlayerInventory.Remove(item);

            _unit.AP -= useItemAp;
            CheckAP(_unit.AP);
        }

        public void OnWaitingSelect(RectTransform rect)
        {
            int ap = _unit.WaitingAP;
            // <br> markers in the table text become newlines before the waiting AP fills {0}.
            string content = string.Format(StringTable["TipWaiting"].Replace("<br>", "\n"), ap);

            ShowButtonTip?.Invoke(rect, content);
        }

        public void OnChangeSkillSelect(RectTransform rect)
        {
            string content = StringTable["TipChangeSkill"];
            ShowButtonTip?.Invoke(rect, content);
        }

        public void OnOpenInventorySelect(RectTransform rect)
        {
            // {0} receives the weapon change cost and {1} the item use cost.
            string content = string.Format(StringTable["TipOpenInventory"].Replace("<br>", "\n"), _unit.ChangeWeaponAP, _unit.UseItemAP);
            ShowButtonTip?.Invoke(rect, content);
        }

        public void OnRestSelect(RectTransform rect)
        {
            string content = StringTable["TipRest"];
            ShowButtonTip?.Invoke(rect, content);
        }

        public void OnFinishSelect(RectTransform rect)
        {
            string content = StringTable["TipFinish"];
            ShowButtonTip?.Invoke(rect, content);
        }
        #endregion View:InventoryView

        #region View:UnitStatusView

        /// <summary>
        /// Puts item into the unit's slot after charging AP. The previous occupant, if any, goes
        /// back into the player inventory, then shortcut cells and the zero-AP check are refreshed.
        /// </summary>
        public void OnEquipUse(EquipType type, InventoryEx item)
        {
            // Unlike OnDragUse, a lack of AP is shown as a billboard over the unit instead of a
            // dialog.
            if (_unit.AP < useItemAp)
            {
                string message = StringTable["MsgAPNotEnough"];
                ShowBillboard(_unit, MessageType.Message, message);
                return;
            }

            _unit.AP -= useItemAp;
            var equip = _unit[type];

            _unit[type] = item;
            Game.PlayData.PlayerInventory.Remove(item);
            if (equip != null)
            {
                Game.PlayData.PlayerInventory.Add(equip);
            }

            SetSkills();
            CheckAP(_unit.AP);
        }

        #endregion View:UnitStatusView

        #region IEventListener<BattleMessageArgs>

        public void OnEvent(BattleMessageArgs e)
        {
            OnBattleMessage(e.Message);
        }

        public void OnEvent(BattleBillboardMessageArgs e)
        {
            ShowBillboard(e.Unit, e.BillboardType, e.Message);
        }

        private void ShowBillboard(BattleUnit unit, MessageType type, string message)
        {
            ShowBillboardPanel?.Invoke(unit, type, message);
        }

        #endregion IEventListener<BattleMessageArgs>

        /// <summary>
        /// Routes a general event to the typed overloads. Anything that is not a BattleMessageArgs
        /// goes to the billboard overload through an as cast.
        /// </summary>
        public void OnEvent(EventArgs e)
        {
            if (e is BattleMessageArgs messageTarget)
            {
                OnEvent(messageTarget);
            }
            else
            {
                OnEvent(e as BattleBillboardMessageArgs);
            }
        }

        #region Inventory Logic

        /// <summary>
        /// Pre-check for item use: returns false and shows the not-enough-AP dialog when AP is
        /// below useItemAp. UseEquipCondition applies the same test.
        /// </summary>
        public bool UseItemCondition()
        {
            if (_unit.AP < useItemAp)
            {
                ShowDialog("MsgAPNotEnough");
                return false;
            }

            return true;
        }

        public bool UseEquipCondition()
        {
            if (_unit.AP < useItemAp)
            {
                ShowDialog("MsgAPNotEnough");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs a normal item's Action for the unit's owner, removes the item only when IsRemove is
        /// set, then charges useItemAp. The AP test is left to UseItemCondition.
        /// </summary>
        public void OnNormalItemUse(InventoryEx item)
        {
            var normalInv = item.Item as NormalInventoryItem;

            if (normalInv.Action != null)
            {
                normalInv.Action
                   .AddVariableIfNotFound<Entity>().SetValue(_unit.Owner);
                normalInv.Action?.GetValue();
                normalInv.Action.Variables.Clear();
            }

            if (normalInv.IsRemove)
            {
                Game.PlayData.PlayerInventory.Remove(item);
            }

            _unit.AP -= useItemAp;
            CheckAP(_unit.AP);
        }

        #endregion Inventory Logic

        #region SkillTree

        public void OnOperativeSkillClick(SkillNodeItem node)
        {
            UpdateOperativeSkll?.Invoke(node);
        }

        public void OnChangeQueueIndex(BattleUnit unit, int step)
        {
            ChangeQueueIndex?.Invoke(unit, step);
        }

        public void OnCounterSkillClick(SkillNodeItem node)
        {
            UpdateCounterSkll?.Invoke(node);
        }

        #endregion SkillTree

        /// <summary>
        /// Previews the AP a selected item would cost. Deselecting previews 0.
        /// </summary>
        public void OnPreUseItem(bool select)
        {
            if (select)
            {
                PreviewUsePoint?.Invoke(useItemAp);
            }
            else
            {
                PreviewUsePoint?.Invoke(0);
            }
        }

        /// <summary>
        /// Treats the argument as a string-table key. When the table has no text for it, the key
        /// itself is shown.
        /// </summary>
        private void ShowDialog(string message)
        {
            string str = StringTable[message];

            if (str.IsNullOrEmpty())
            {
                str = message;
            }

            ShowDialogAction?.Invoke(string.Empty, str);
        }

        /// <summary>
        /// Binds a dragged skill to shortcut slot index in two places: the character's entry in
        /// Game.PlayData.SkillShortcut (skill ids) and the unit's Shortcut list (indices into
        /// Skills).
        /// </summary>
        public void OnSkillEndDrag(int index, SkillNodeItem skill)
        {
            var dic = Game.PlayData.SkillShortcut;
            var key = _unit.Character.Id;

            //確認ShortCut是否已有被RASKILL綁定，若有先將其移除
            var idx = _unit.Shortcut.FindIndex(i => i.Equals(_unit.Skills.FindIndex(s => s.Id.Equals(skill.Id))));
            // A slot already holding this skill is cleared first, so the skill ends up in one
            // slot. Moving a skill from slot 2 to slot 5 leaves slot 2 as an empty string and -1.
            if (idx > -1)
            {
                dic[key][idx] = string.Empty;
                _unit.Shortcut[idx] = -1;
            }

            dic[key][index] = skill.Id;
            int skillIndex = _unit.Skills.FindIndex(s => s.Id.Equals(skill.Id));
            _unit.Shortcut[index] = skillIndex;
            SetSkills();
        }

        /// <summary>
        /// Ignores clicks while HP is 0 or below, and reports an AP shortfall. MP is checked here
        /// only for MoveSelector skills. SkillNodeClicked is raised only when all checks pass.
        /// </summary>
        public void OnSkillShortcutClick(SkillNodeItem skill)
        {
            if (_unit.HP <= 0)
            {
                return;
            }

            if (_unit.AP < skill.ActionPointCost)
            {
                ShowDialog("MsgAPNotEnough");
                return;
            }

            if (skill.Selector is MoveSelector && _unit.MP < skill.ManaCost)
            {
                ShowDialog("MsgMPNotEnough");
                return;
            }

            SkillNodeClicked?.Invoke(skill);
        }

        /// <summary>
        /// Records the tab and recomputes useItemAp. Before any unit is set, only the tab is
        /// stored, and OnUnitChange computes the cost later.
        /// </summary>
        public void OnTableChange(int idx)
        {
            inventType = idx;
            if (_unit != null)
            {
                useItemAp = inventType == 0 ? _unit.UseItemAP : _unit.ChangeWeaponAP;
            }
        }

        /// <summary>
        /// When the unit cannot change neigong, the not-enough-AP message is printed through the
        /// battle controller. Otherwise the view opens an operative list whose clicks go to
        /// OnOperativeSkillClick.
        /// </summary>
        public void OpenOperativeSkill()
        {
            if (_unit.CanChangeNeigong == false)
            {
                battleController.Print(_unit, "MsgAPNotEnough");
                return;
            }

            // The list controller is created without a unit.
            OpenSkill?.Invoke(OnOperativeSkillClick, new WgOperativeSkillController(null));
        }

        public void OpenCounterSkill()
        {
            OpenSkill?.Invoke(OnCounterSkillClick, new WgCounterSkillController(null));
        }

        /// <summary>
        /// Fill callback for the log scroll view. Indexes past the end leave the cell unchanged.
        /// </summary>
        public void UpdateMessageCell(UIScrollCellBase cell, int idx)
        {
            if (idx >= messages.Count)
            {
                return;
            }
            cell.text.text = messages[idx];
        }

        /// <summary>
        /// Returns true for every id.
        /// </summary>
        private bool CheckTalent(string id)
        {
            return true;
        }

        /// <summary>
        /// FinishAp is raised only when AP is exactly zero.
        /// </summary>
        private void CheckAP(int ap)
        {
            if (ap == 0)
            {
                FinishAp?.Invoke();
            }
        }

        /// <summary>
        /// Keeps one durability subscription per slot. It detaches from the item recorded for the
        /// slot, or the character's current equip on first use, attaches to the new item and
        /// records it. It then refreshes the slot view, durability and carried weight.
        /// </summary>
        private void Equip_ValueChanged(EquipType type, InventoryEx equip)
        {
            var oldEquip = subscribedEquips.TryGetValue(type, out var subscribed) ? subscribed : _unit.Character.Equip[type];
            if (oldEquip != null)
            {
                oldEquip.PropertyChanged -= GetEquipHandler(type);
            }

            if (equip != null)
            {
                equip.PropertyChanged += GetEquipHandler(type);
            }
            subscribedEquips[type] = equip;

            UpdateEquip?.Invoke(type, equip);

            var flag = equip != null;
            // An empty slot sends -1 and false. Durability 30 of 120 sends 0.25.
            UpdateEquipDurability?.Invoke(type, flag ? (float)equip.Durability / equip.MaxDurability : -1, flag);

            var weight = _unit.Character.Equip.Weight;
            var maxWeight = _unit.Character.MaxWeight;
            // Weight is drawn white while below the maximum and red once it reaches or passes it.
            UpdateWeight?.Invoke(weight, maxWeight, weight < maxWeight ? Color.white : Color.red);
        }

        /// <summary>
        /// Only Durability changes are handled, and the ratio is sent the same way
        /// Equip_ValueChanged sends it.
        /// </summary>
        private void WeaponPropertyChange(EquipType equipType, object sender, PropertyChangedEventArgs e)
        {
            InventoryEx invEx = sender as InventoryEx;
            switch (e.PropertyName)
            {
                case nameof(InventoryEx.Durability):
                    var flag = invEx != null;
                    UpdateEquipDurability?.Invoke(equipType, flag ? (float)invEx.Durability / invEx.MaxDurability : -1, flag);
                    break;
            }
        }

        /// <summary>
        /// Shows the bar animation when the fill ratio is above 0 and at most doAnimationValue. For
        /// example, 20/100 = 0.2 shows it, while 0.3 or 0 hides it.
        /// </summary>
        private void OnBarValueChange(BattleProperty property, float value)
        {
            int top = 0;
            bool show = false;
            if (value <= doAnimationValue && value > top)
            {
                show = true;
            }
            else if (value > doAnimationValue || value <= top)
            {
                show = false;
            }

            BarAnimation?.Invoke(property, show);
        }

        /// <summary>
        /// Maps unit property names to view events. AP and MP changes also rerun SetSkills, because
        /// shortcut usability depends on them.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BattleProperty battleProperty = BattleProperty.None;
            // Names with no matching BattleProperty leave None, which is only read in the talent
            // case.
            Enum.TryParse(e.PropertyName, out battleProperty);

            // Talent values are scaled by 1/MaxTalentProp. For example, Critical 30 with a maximum
            // of 100 sends 0.3.
            var calVal = 1f / _unit.MaxTalentProp;
            switch (e.PropertyName)
            {
                case nameof(BattleUnit.AP):
                case nameof(BattleUnit.MaxAP):
                    UpdateAp?.Invoke(_unit.AP, _unit.MaxAP);
                    SetSkills();
                    break;

                case nameof(BattleUnit.HP):
                case nameof(BattleUnit.MaxHP):
                    OnBarValueChange(BattleProperty.HP, (float)_unit.HP / _unit.MaxHP);
                    UpdateHp?.Invoke(_unit.HP, _unit.MaxHP);
                    break;

                case nameof(BattleUnit.MP):
                case nameof(BattleUnit.MaxMP):
                    OnBarValueChange(BattleProperty.MP, (float)_unit.MP / _unit.MaxMP);
                    UpdateMp?.Invoke(_unit.MP, _unit.MaxMP);
                    SetSkills();
                    break;

                case nameof(BattleUnit.Critical):
                case nameof(BattleUnit.Release):
                case nameof(BattleUnit.Combo):
                case nameof(BattleUnit.CounterAttack):
                case nameof(BattleUnit.Trick):
                    UpdateTalent?.Invoke(battleProperty, _unit[battleProperty] * calVal);
                    break;

                case nameof(BattleUnit.IsUsingItem):
                    int idx = 1;
                    // While an item is in use and tab 1 is not already selected, tab 1 is sent;
                    // otherwise tab 0. The third argument is false while an item is in use.
                    idx = _unit.IsUsingItem && inventType != idx ? idx : 0;
                    UpdateInvTab(0, idx, !_unit.IsUsingItem);
                    break;
            }
        }

        #region View:TurnView

        private void OnUnitAdd(BattleUnit unit)
        {
            UnitAdd?.Invoke(unit);
        }

        #endregion View:TurnView

        /// <summary>
        /// Detaches from the current unit so its changes stop driving the views. Does nothing
        /// before the first unit.
        /// </summary>
        private void UnitRemoveEvent()
        {
            if (_unit != null)
            {
                _unit.PropertyChanged -= OnPropertyChanged;
                _unit.Character.Equip.ValueChanged -= this.Equip_ValueChanged;
            }
        }

        /// <summary>
        /// Switches the shown unit. The previous unit is detached first so that two units never
        /// drive the same views. Then every view receives the new unit's starting state.
        /// </summary>
        private void OnUnitChange(BattleUnit unit)
        {
            UnitRemoveEvent();

            _unit = unit;

            _unit.PropertyChanged += OnPropertyChanged;
            _unit.Character.Equip.ValueChanged += this.Equip_ValueChanged;

            // Computed here because OnTableChange skips this while no unit exists.
            useItemAp = inventType == 0 ? _unit.UseItemAP : _unit.ChangeWeaponAP;
            UpdateUnit?.Invoke(unit);

            SetSkills();

            OnBarValueChange(BattleProperty.HP, (float)_unit.HP / _unit.MaxHP);
            OnBarValueChange(BattleProperty.MP, (float)_unit.MP / _unit.MaxMP);

            var weight = _unit.Character.Equip.Weight;
            var maxWeight = _unit.Character.MaxWeight;
            UpdateWeight?.Invoke(weight, maxWeight, weight < maxWeight ? Color.white : Color.red);
            int idx = _unit.IsUsingItem ? 1 : 0;
            this.UpdateInvTab(0, idx, !_unit.IsUsingItem);

            // Called directly for each slot. subscribedEquips still holds the previous unit's
            // items, so handlers move from those items to the new unit's equipment, and the slot
            // views refresh without waiting for ValueChanged.
            Equip_ValueChanged(EquipType.MajorWeapon, _unit[EquipType.MajorWeapon]);
            Equip_ValueChanged(EquipType.MinorWeapon, _unit[EquipType.MinorWeapon]);
            Equip_ValueChanged(EquipType.Cloth, _unit[EquipType.Cloth]);

            this.CurrentButtonAction?.Invoke(this.CheckTalent(SlowFirst));
        }

        private void OnUnitRemove(BattleUnit unit)
        {
            UnitRemove?.Invoke(unit);
        }

        /// <summary>
        /// Redraws each shortcut cell with whether its skill is usable now. With a Shortcut list,
        /// cell i shows Skills[Shortcut[i]] and -1 means empty. Without one, the first SkillCount
        /// skills fill the cells in order and leftover cells are empty.
        /// </summary>
        private void SetSkills()
        {
            Action<int, SkillNodeItem> updateAction = (idx, node) =>
            {
                // Empty cells are reported as usable, with the has-skill argument false.
                bool canUse = node == null;
                if (node != null)
                {
                    // Skills whose AffectedType is Enemy skip the MP test. The others need MP of
                    // at least ManaCost, and every skill needs enough AP and a passing
                    // WeaponCheck.
                    bool canCast = node.AffectedType == Affected.Enemy ? true
                        : _unit.MP >= node.ManaCost;
                    bool hasEnough = _unit.AP >= node.ActionPointCost;
                    canUse = canCast && hasEnough && _unit.WeaponCheck(node.HurtType);
                }

                UpdateSkillCell?.Invoke(idx, node != null, node, canUse);
                return;
            };

            if (_unit.Shortcut.Count > 0)
            {
                for (int i = 0; i < _unit.Shortcut.Count; i++)
                {
                    //對ShortCut做檢查
                    var skill = _unit.Shortcut[i] > -1 ? _unit.Skills[_unit.Shortcut[i]] : null;
                    updateAction(i, skill);
                }
            }
            else
            {
                for (int i = 0; i < SkillCount; i++)
                {
                    var skill = i < _unit.Skills.Count ? _unit.Skills[i] : null;
                    updateAction(i, skill);
                }
            }
        }

        /// <summary>
        /// Formats the turn label from the CurrentTurn string. Without a table entry it falls back
        /// to "CurrentTurn n". The label is sent together with the controller's UnprocessUnit list.
        /// </summary>
        private void TurnChange(int turn)
        {
            var str = StringTable["CurrentTurn"];
            var strTurn = str.IsNullOrEmpty() ? string.Concat("CurrentTurn ", turn) : string.Format(str, turn);
            UpdateTurn?.Invoke(strTurn, battleController.UnprocessUnit);
        }

        #region Event

        public event Action<BattleProperty, bool> BarAnimation;

        public event Action FinishAp;

        public event Action<int> PreviewUsePoint;

        public event Action<BattleUnit, int> ChangeQueueIndex;

        public event Action<BattleUnit, MessageType, string> ShowBillboardPanel;

        public event Action<SkillNodeItem> SkillNodeClicked;

        public event Action<BattleUnit> UnitAdd;

        public event Action<BattleUnit> UnitRemove;

        public event Action<int, int> UpdateAp;

        public event Action<EquipType, InventoryEx> UpdateEquip;

        public event Action<float, float> UpdateHp;

        public event Action<SkillNodeItem> UpdateOperativeSkll;

        public event Action<SkillNodeItem> UpdateCounterSkll;

        public event Action<int> UpdateMessage;

        public event Action<float, float> UpdateMp;

        /// <summary>
        /// Arguments: cell index, whether the cell holds a skill, the skill, and whether it can be
        /// used now.
        /// </summary>
        public event Action<int, bool, SkillNodeItem, bool> UpdateSkillCell;

        public event Action<string, List<BattleUnit>> UpdateTurn;

        public event Action<BattleUnit> UpdateUnit;

        public event Action<BattleProperty, float> UpdateTalent;

        public event Action<float, float, Color> UpdateWeight;

        public event Action<SkillNodeType, SkillNodeItem, int> UpdateCurrent;

        /// <summary>
        /// Slot, durability ratio (or -1), and whether the slot holds an item.
        /// </summary>
        public event Action<EquipType, float, bool> UpdateEquipDurability;

        /// <summary>
        /// Carries the click callback and the list controller the view should show.
        /// </summary>
        public event Action<Action<SkillNodeItem>, WgBattleSkillController> OpenSkill;

        public event Action<int, int, bool> UpdateInvTab;

        public event Action<bool> CurrentButtonAction;

        public event Action<string, string> ShowDialogAction;

        public event Action<RectTransform, string> ShowButtonTip;

        #endregion Event
    }
}
