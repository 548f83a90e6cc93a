/*
 * Lets the player pick damaged weapons and armor, including gear worn by teammates, and pay to
 * restore their durability. DoOrder first pulls every teammate's worn equipment into Model, then
 * lays out filterInventory as worn items, older items and new items, each group sorted by
 * durability. Clicking a damaged cell toggles it in SelectItems and recomputes the cost, which is
 * the sum of the fm_repair formula per item after an Area.鐵匠舖 achievement discount. Repairing sets
 * durability to the maximum where the item is stored and in Model, deducts the cost through
 * SetMoneyAction and raises friendliness for that area.
 */
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.Flow;
using UnityEngine;
using static Fenratro.Utility.Extensions;
using System;
using Fenratro.Audio;
using System.Linq;

namespace Fenratro.UI
{
    public class RepairInventoryController : PlayerInventoryController
    {
        /// <summary>
        /// Selected cells keyed by their index in filterInventory, so the keys are positions rather
        /// than item ids; they are cleared after each repair.
        /// </summary>
        private Dictionary<int, InventoryEx> SelectItems = new Dictionary<int, InventoryEx>();
        /// <summary>
        /// The teammates' worn items that GetWearingInventories added to Model, kept so
        /// RemoveEquipItems can take exactly those back out.
        /// </summary>
        private List<InventoryEx> wearingItems = new List<InventoryEx>();

        private int repairCost;
        /// <summary>
        /// Cached player money. It is read in IniMoney and reduced locally after each repair, so
        /// the display stays current without reading the player data again.
        /// </summary>
        private int haveMoey;
        public Action<int> UpdateTotalCost;
        public Action<int> UpdateHaveMoney;
        public Action<Color> UpdateRepairCostColor;
        public Action<bool> ShowRepairSelectedButton;
        /// <summary>
        /// The cell last passed to SelectCell; ClickCell refreshes it so its selection mark follows
        /// the toggle.
        /// </summary>
        private UIScrollCellBase selectCell;

        #region Constructors    .

        public RepairInventoryController(Inventory model, params IView<Inventory>[] view)
        : base(model)
        {
            currentType = 0;
            // The single entry at index 0 is what MatchNewType returns for repairable items.
            InventoryTypeArray = new InventoryType[] { InventoryType.Weapon_Armor };
        }
        #endregion  

        /// <summary>
        /// UpdateTotalCost and UpdateHaveMoney are called here without a null check, so both must
        /// be assigned before this method runs.
        /// </summary>
        public void IniMoney()
        {
            repairCost = 0;
            UpdateTotalCost(repairCost);
            ShowRepairSelectedButton?.Invoke(repairCost != 0);
            haveMoey = Game.PlayData.Player.Data[CharacterProperty.Money].Value;
            UpdateHaveMoney(haveMoey);
        }

        public override void SelectCell(UIScrollCellBase cell, int index)
        {
            base.SelectCell(cell, index);
            selectCell = cell;
        }

        public override void DeselectCell()
        {
            base.DeselectCell();
            selectCell = null;
        }
        public override void ClickCell(int index)
        {
            HideTip?.Invoke();
            InventoryEx it = filterInventory[index];
            if (it == null) return;
            inventoryEx = it;
            // Items already at full durability cannot be selected.
            if (inventoryEx.Durability >= inventoryEx.MaxDurability) return;
            // This is a toggle: a second click on the same index removes it from the selection.
            if (SelectItems.ContainsKey(index))
            {
                SelectItems.Remove(index);
            }
            else
            {
                SelectItems.Add(index,inventoryEx);
            }
            // The cost is recalculated over the whole selection rather than adjusted by one item,
            // so the total always matches SelectItems.
            ComputeRepairCosts(SelectItems);
            if(selectCell != null)
            {
                UpdateCell(selectCell, index);
            }
        }

        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            InventoryEx item = filterInventory[index];
            Sprite icon = null;
            string text = string.Empty;
            bool isNew = false;
            bool isSelect = false;
            bool isEquip = false;
            bool isDurability = false;
            if (item != null)
            {
                icon = GetItemSprite(index);
                text = item.Item.Name;
                isNew = item.IsNew;
                isSelect = SelectItems.ContainsKey(index);
                // Worn items are matched by IsTheSame, not by reference.
                isEquip = wearingItems.Exists(x => x.IsTheSame(item));
                isDurability = item.Durability < item.MaxDurability;
            }
            cell.SetCellView(
                icon, text, isNew,
                isSelect, isEquip, isDurability);
        }

        public void RepairSeletedItems()
        {
            if(SelectItems.Count <= 0)
            {
                return;
            }
            // The cost is recomputed from the current selection instead of reusing the cached
            // repairCost.
            repairCost = ComputeRepairCosts(SelectItems.Values.ToList());
            foreach (var item in SelectItems)
            {
                ApplyRepair(item.Value);
            }
            // Both the local cache and the player's money are reduced: haveMoey for display, and
            // SetMoneyAction with Method.Sub for the stored value.
            haveMoey -= repairCost;
            new SetMoneyAction
            {
                method = SetFlagAction.Method.Sub,
                value = repairCost,
            }.GetValue();
            // Friendliness rises by 1% of the cost, rounded up. A cost of 250 gives 2.5, which
            // becomes 3, and any cost from 1 to 100 gives 1.
            Game.PlayData.AreaFriendly[Area.鐵匠舖] += Mathf.CeilToInt(repairCost * 0.01f);
            repairCost = 0;
            UpdateTotalCost(repairCost);
            UpdateHaveMoney(haveMoey);
            SelectItems.Clear();
            var se = new SoundEffect("RepairFinish");
            se.PlayOnce();
            // The view is redrawn after the selection is cleared, so no cell still shows as
            // selected.
            UpdateInventoryView(string.Empty, 0, 0);
            UpdateView?.Invoke(filterInventory.Count);
        }

        public void RepairAllItems()
        {
            var repairMessage = string.Empty;
            Action<bool> repairCharacterEquipItemHandle = null;
            // Padding cells are null and skipped; only items below maximum durability are
            // repaired.
            var broken = filterInventory.Where(item => item != null && item.Durability < item.MaxDurability);
            List<InventoryEx> repairItems = broken.ToList();
            // Three outcomes share one dialog: nothing to repair (UIRepairDialog3, no handler),
            // too expensive (UIRepairDialog2 with the cost), or affordable (UIRepairDialog1 with
            // the cost and a confirm handler).
            if (repairItems.Count <= 0)
            {
                repairMessage = Game.Data.Get<StringTableItem>("UIRepairDialog3")?.StringValue;
            }
            else
            {
                repairCost = ComputeRepairCosts(repairItems);
                if (repairCost > haveMoey)
                {
                    repairMessage = Game.Data.Get<StringTableItem>("UIRepairDialog2")?.StringValue;
                    repairMessage = string.Format(repairMessage, repairCost);
                }
                else
                {
                    repairMessage = Game.Data.Get<StringTableItem>("UIRepairDialog1")?.StringValue;
                    repairMessage = string.Format(repairMessage, repairCost);
                    // The repair only runs if the dialog reports confirmation, and it repeats the
                    // steps of RepairSeletedItems over the broken items.
                    Action repairEvent = () =>
                    {
                        foreach (var item in repairItems)
                        {
                            ApplyRepair(item);
                        }
                        haveMoey -= repairCost;
                        new SetMoneyAction
                        {
                            method = SetFlagAction.Method.Sub,
                            value = repairCost,
                        }.GetValue();
                        Game.PlayData.AreaFriendly[Area.鐵匠舖] += Mathf.CeilToInt(repairCost * 0.01f);
                        repairCost = 0;
                        UpdateTotalCost(repairCost);
                        UpdateHaveMoney(haveMoey);
                        SelectItems.Clear();
                        var se = new SoundEffect("RepairFinish");
                        se.PlayOnce();
                        UpdateInventoryView(string.Empty, 0, 0);
                        UpdateView?.Invoke(filterInventory.Count);
                    };
                    repairCharacterEquipItemHandle = (bool confirm) =>
                    {
                        if (confirm) repairEvent?.Invoke();
                    };
                }
            }
            Game.UI.ShowDialog(string.Empty, repairMessage, repairCharacterEquipItemHandle, false);
        }
        private void ApplyRepair(InventoryEx itemEx)
        {
            var maxDurability = itemEx.MaxDurability;
            // Worn items live in a teammate's Equip rather than in PlayerInventory, so the
            // durability is written where the item is actually held.
            if (wearingItems.Exists(x => x.IsTheSame(itemEx)))
            {
                foreach (var character in Game.Teammates.GetAllData<CharacterData>())
                {
                    bool end = false;
                    foreach (var equipData in character.Equip)
                    {
                        if (equipData.Value != null && equipData.Value.IsTheSame(itemEx))
                        {
                            Game.Teammates.GetAllData<CharacterData>()
                                             .Where(x => x.Id == character.Id)
                                             .First().Equip[equipData.Key].Durability = maxDurability;
                            end = true;
                            break;
                        }
                    }
                    // The end flag carries the inner break out to the teammate loop, so only the
                    // first match is repaired.
                    if (end)
                        break;
                }
            }
            else
            {
                foreach (var item in Game.PlayData.PlayerInventory)
                {
                    if (item != null && item.IsTheSame(itemEx))
                    {
                        Game.PlayData.PlayerInventory.Where(x => x != null && x.IsTheSame(itemEx))
                                                     .First().Durability = maxDurability;
                        break;
                    }
                }
            }
            // Model is updated as well, so the listed entry shows the new durability.
            Model.Find(x => x != null && x.IsTheSame(itemEx)).Durability = maxDurability;
        }

        /// <summary>
        /// 判斷表格的物品種類是否(武與防)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override int MatchNewType(InventoryItem item)
        {
            // Integer division gives the hundreds group: a type value of 105 gives 1, and 210
            // gives 2.
            int tableType = (int)item.Type / 100;
            //1:武 2:防
            if (tableType == 1 || tableType == 2)
            {
                // Jewelry_Armor and Fashion_Armor fall in a repairable group but are excluded.
                if(item.Type == InventoryType.Jewelry_Armor || item.Type == InventoryType.Fashion_Armor)
                {
                    return -1;
                }
                return 0;
            }
            else
            {
                return -1;
            }
        }

        private void ComputeRepairCosts(Dictionary<int, InventoryEx> dic)
        {
            List<InventoryEx> exs = dic.Values.ToList();
            repairCost = ComputeRepairCosts(exs);
            UpdateTotalCost?.Invoke(repairCost);
            // Red marks a cost above the cached money; otherwise the cost is shown in the RGB
            // color 232/193/10.
            Color color = repairCost > haveMoey ? Color.red : new Color(232f / 255f, 193f / 255f, 10f / 255f);
            // The repair button is offered only when the cost does not exceed the money, so a
            // total exactly equal to the money still allows a repair.
            bool repair = repairCost <= haveMoey ? true : false;
            UpdateRepairCostColor?.Invoke(color);
            ShowRepairSelectedButton?.Invoke(repair);
        }

        private int ComputeRepairCosts(List<InventoryEx> list)
        {
            float repairCosts = 0;
            foreach (var item in list)
            {
                var price = item.Item.SellPrice;
                var maxDurability = item.MaxDurability;
                var durability = item.Durability;
                // Each item's value is discounted before it is summed, and the total is rounded
                // once. Two items at 10.4 give 20.8, which rounds to 21, whereas rounding each
                // item separately would give 20.
                float value = GetFormulaValue(price, maxDurability, durability);
                value = PriceOff(value);
                repairCosts += value;
            }
            // Mathf.RoundToInt rounds an exact .5 to the nearest even number, so 20.5 becomes 20.
            return Mathf.RoundToInt(repairCosts);
        }
        protected float PriceOff(float value)
        {
            var orginPrice = value;
            // Only the Area.鐵匠舖 flags count. The 80 flag gives 0.8, and the 90 flag is checked
            // only when the 80 flag is unset, so the two never stack: 50 becomes 40 or 45.
            string achievementName = GameConfig.AchievementTitle + "Area" + (int)Area.鐵匠舖 + "_80";
            if (Game.Blackboard.GetEntry<int>(achievementName) == 1)
            {
                value *= 0.8f;
            }
            else
            {
                achievementName = GameConfig.AchievementTitle + "Area" + (int)Area.鐵匠舖 + "_90";
                if (Game.Blackboard.GetEntry<int>(achievementName) == 1)
                {
                    value *= 0.9f;
                }
            }
            if (value != orginPrice)
                Logger.Log("有打折喔：原價" + orginPrice + "  特價：" + value);
            return value;
        }

        public override void DoOrder()
        {
            // Worn gear is gathered first, so it is already in wearingItems before the loop below
            // skips it.
            GetWearingInventories();
            List<InventoryEx> toDoOrder_New = new List<InventoryEx>();
            List<InventoryEx> toDoOrder_Old = new List<InventoryEx>();

            foreach (InventoryEx item in filterInventory)
            {
                // The scan stops at the first null, treating it as the start of the padding that
                // SupplementNull appends.
                if (item == null) break;
                // Worn items are skipped here and placed at the top from wearingItems instead.
                if (wearingItems.Exists(itemEx => itemEx.IsTheSame(item))) continue;
                if (item.IsNew)
                {
                    toDoOrder_New.Add(item);
                }
                else
                {
                    toDoOrder_Old.Add(item);
                }
            }

            filterInventory.Clear();
            // The final order is worn items, then items already seen, then new items, with each
            // group sorted by durability from high to low.
            if (wearingItems.Count > 0)
            {
                wearingItems.OrderByDescending(x => x.Durability)
                            .ForEach(item => filterInventory.Add(item, 1));
            }
            if (toDoOrder_Old.Count > 0)
            {
                toDoOrder_Old.OrderByDescending(x => x.Durability)
                             .ForEach(item => filterInventory.Add(item, 1));
            }
            if (toDoOrder_New.Count > 0)
            {
                toDoOrder_New.OrderByDescending(x => x.Durability)
                             .ForEach(item => filterInventory.Add(item, 1));
            }
            // Pads the list with nulls to fill the page and line counts.
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }
        private void GetWearingInventories()
        {
            // Earlier worn copies are taken out of Model first, so repeated calls do not add them
            // twice.
            RemoveEquipItems();
            IEnumerable<CharacterData> characterDatas = Game.Teammates.GetAllData<CharacterData>();
            if (characterDatas == null) return;
            foreach (var character in characterDatas)
            {
                for (int i = 0; i < character.Equip.Count; i++)
                {
                    var itemEx = character.Equip[i];
                    // Only equipment with a type value below 202 is listed.
                    if (itemEx != null && (int)itemEx.Item.Type < 202)
                    {
                        // Items without an Id receive "InvNo" followed by a new number from
                        // Game.PlayData.NewInvenotyNo.
                        if (string.IsNullOrEmpty(itemEx.Id)) itemEx.Id = "InvNo" + Game.PlayData.NewInvenotyNo();
                        // Worn items are marked as not new, so UpdateCell shows no new mark for
                        // them.
                        itemEx.IsNew = false;
                        wearingItems.Add(itemEx);
                        Model.Add(itemEx, 1);
                    }
                }
            }
        }
        public void RemoveEquipItems()
        {
            if (wearingItems.Count > 0)
            {
                foreach (var invEx in wearingItems)
                {
                    // Removes one of each item, matching the single copy added in
                    // GetWearingInventories.
                    if (invEx != null)
                       Model.Remove(invEx, 1);
                }
            }
            wearingItems.Clear();
        }
        private float GetFormulaValue(int price,int maxDurability,int durability)
        {
            // Without an fm_repair formula the value stays 0, so the repair costs nothing.
            var formula = Game.Data.Get<FormulaItem>("fm_repair");
            float value = 0;
            if (formula != null)
            {
                value = formula.Evaluate(new Dictionary<string, int>()
                {
                    {"price",price},
                    {"maxDurability",maxDurability},
                    {"durability",durability},
                });
            }
            return value;
        }
    }
}
