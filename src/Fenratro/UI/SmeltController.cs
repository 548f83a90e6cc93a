/*
 * Runs a smelting screen. It loads every SmeltFormulaItem from the data provider into smeltList
 * and fills list cells on request. When a formula cell is clicked, it rebuilds the material slots
 * for that formula's MaterialCount and shows a hint of which materials fit. Slots live in
 * materialDic, keyed 0..MaterialCount-1. SetMaterial moves one unit at a time between a slot and
 * playerInventory, and AutoFill, ReturnAllMaterials, SmeltFinish and the material cancel all go
 * through it. The material methods read currentItem, so OnCellClicked must have picked a formula
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.UI
{
    public class SmeltController
    {
        private IDataProvider dataManager;
        private Inventory playerInventory;
        private List<SmeltFormulaItem> smeltList = new List<SmeltFormulaItem>();
        private SmeltFormulaItem currentItem;
        /// <summary>
        /// -1 means no formula cell is selected, so UpdateCell highlights none until OnCellClicked
        /// runs.
        /// </summary>
        private int currentCellIndex = -1;
        /// <summary>
        /// Slot index to the stack placed there; a null value is an empty slot. Keys exist only for
        /// the current formula's slot count, which is how SetMaterial and OnMaterialSelect reject
        /// other indexes.
        /// </summary>
        private Dictionary<int, InventoryEx> materialDic = new Dictionary<int, InventoryEx>();

        public Action ResetScroll;
        public Action<int> OnUpdateView;

        public Action<int, Sprite> SetMaterialIcon;
        public Action<int, bool> ShowMaterialCell;
        public Action<bool> ShowMaterialPage;
        public Action<int, SmeltFormulaItem> OpenInventory;
        public Action<object[]> ShowMaterialTip;
        public Action<string, string> SetMaterialHint;

        public SmeltController(IDataProvider data, Inventory inventory)
        {
            dataManager = data;
            playerInventory = inventory;
            LoadSmeltFormulas();
        }

        private void LoadSmeltFormulas()
        {
            // Clearing first keeps a reload from duplicating formulas; cell indexes follow the
            // order in which the provider's collection enumerates.
            smeltList.Clear();
            var smeltData = dataManager.Get<SmeltFormulaItem>();
            if (smeltData.HasData())
            {
                foreach (var item in smeltData)
                {
                    smeltList.Add(item.Value);
                }
            }
        }

        /// <summary>
        /// Every stack still in a slot is first handed back, one unit each, to
        /// Game.PlayData.PlayerInventory, so switching formulas does not lose placed materials.
        /// Then slots 0..maxCount-1 are recreated empty with cleared icons and shown, and cells
        /// maxCount..9 are hidden; e.g. maxCount 4 shows cells 0-3 and hides 4-9.
        /// </summary>
        private void InitMaterialDictionary(int maxCount)
        {
            if (materialDic.HasData())
            {
                foreach (var item in materialDic)
                {
                    if (item.Value != null)
                    {
                        Game.PlayData.PlayerInventory.Add(item.Value, 1);
                    }
                }
            }
            materialDic.Clear();
            for (int i = 0; i < maxCount; i++)
            {
                materialDic.Add(i, null);
                SetMaterialIcon?.Invoke(i, null);
                ShowMaterialCell?.Invoke(i, true);
            }
            for (int i = maxCount; i < 10; i++)
            {
                ShowMaterialCell?.Invoke(i, false);
            }
        }

        public void UpdateView()
        {
            OnUpdateView?.Invoke(smeltList.Count);
            ResetScroll?.Invoke();
        }

        public void UpdateCell(UIScrollCellBase cell, int idx)
        {
            // Indexes past the list end are ignored, and a null formula entry leaves the cell as
            // it was.
            if (smeltList.Count <= idx)
            {
                return;
            }
            SmeltFormulaItem item = smeltList[idx];
            string itemId = string.Empty;
            Sprite itemIcon = null;
            string itemName = string.Empty;
            if (item != null)
            {
                itemId = item.Id;
                itemIcon = GetItemIcon(item.ItemId);
                itemName = GetItemName(item.ItemId);

                object[] parameter = { itemId, itemIcon, itemName };
                cell.SetCellView(parameter);
                // This second call passes only the selection flag, so the clicked cell renders
                // highlighted.
                cell.SetCellView(idx == currentCellIndex);
            }
        }

        public void OnCellClicked(int idx)
        {
            // Stored before the range check, so even an out-of-range click removes the highlight
            // from the previous cell.
            currentCellIndex = idx;
            if (smeltList.Count <= idx)
            {
                return;
            }
            var item = smeltList[idx];
            if (item == null)
            {
                return;
            }
            currentItem = item;
            // Rebuilding the slots here returns the previous formula's materials before new ones
            // can be placed.
            InitMaterialDictionary(currentItem.MaterialCount);
            ShowMaterialPage?.Invoke(true);
            string materialHint = dataManager.GetString("UIAlchemyMaterialTitle") + "：";
            string materialContent = string.Empty;
            if (item.AssignedMaterials.HasData())
            {
                foreach (var i in item.AssignedMaterials)
                {
                    materialContent += i.Name + "、";
                }
                // Drops the trailing separator: names A and B give "A、B、" and then "A、B".
                materialContent = materialContent.Substring(0, materialContent.Length - 1);
            }
            else
            {
                // Without assigned materials, the hint fills a format string with the level and
                // type names, looked up by keys built from the integer values of MaterialLevel and
                // Type, plus the number of materials needed.
                materialContent = string.Format(dataManager.GetString("UISmeltMaterialHintText"),
                    dataManager.GetString("InventoryLevel" + (int)item.MaterialLevel),
                    dataManager.GetString("InventoryType" + (int)item.Type),
                    item.MaterialCount);
            }

            SetMaterialHint?.Invoke(materialHint, materialContent);
        }

        private Sprite GetItemIcon(string itemId)
        {
            return GetItem(itemId)?.Icon;
        }

        private string GetItemName(string itemId)
        {
            return GetItem(itemId)?.Name;
        }

        /// <summary>
        /// Null or empty ids give null without a lookup, so GetItemIcon and GetItemName also yield
        /// null.
        /// </summary>
        private InventoryItem GetItem(string id)
        {
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            return dataManager.Get<InventoryItem>(id);
        }

        /// <summary>
        /// 添加材料
        /// </summary>
        /// <param name="idx">材料格子的索引</param>
        /// <param name="itemEx">添加的材料</param>
        /// <param name="needReturn">是否需要放回已添加的材料</param>
        public void SetMaterial(int idx, InventoryEx itemEx, bool needReturn = true)
        {
            // Indexes outside the current formula's slots are ignored.
            if (!materialDic.ContainsKey(idx))
            {
                return;
            }
            // With needReturn the stack being replaced goes back to playerInventory as one unit;
            // SmeltFinish passes false so placed units are consumed instead.
            if (needReturn)
            {
                if (materialDic[idx] != null)
                {
                    playerInventory.Add(materialDic[idx], 1);
                }
            }
            materialDic[idx] = itemEx;
            if (itemEx != null)
            {
                // Each slot holds one unit, so one is taken from the stack per placement.
                playerInventory.Remove(itemEx, 1);
                SetMaterialIcon?.Invoke(idx, itemEx?.Item?.Icon);
            }
            else
            {
                SetMaterialIcon?.Invoke(idx, null);
            }
        }

        /// <summary>
        /// Fills empty slots in order. It draws from the formula's assigned materials when there
        /// are any, otherwise from any stack whose item type and level match the formula. Slots
        /// already filled are skipped, not replaced.
        /// </summary>
        public void AutoFill()
        {
            int max = currentItem.MaterialCount;
            int current = 0; // 已添加的材料数
            if (currentItem.AssignedMaterials.HasData()) // 有指定材料则从中遍历
            {
                foreach (var normalItem in currentItem.AssignedMaterials)
                {
                    var inventoryExs = playerInventory.FindAll(i => i != null && i.ItemId == normalItem.Id);
                    if (inventoryExs.HasData())
                    {
                        foreach (var stack in inventoryExs)
                        {
                            // The available count comes from CheckCount on a one-stack list, and
                            // stacks reporting zero are passed over.
                            int haveCount = playerInventory.CheckCount(new List<InventoryEx>() { stack });
                            if (haveCount > 0)
                            {
                                FillWithItem(ref current, max, stack, haveCount);
                                if (current >= max)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                InventoryType currentType = currentItem.Type;
                InventoryLevel currentLevel = currentItem.MaterialLevel;
                var foundInventories = playerInventory.FindAll(i => i != null && i.Item.Type == currentType && i.Level == currentLevel);
                if (!foundInventories.HasData())
                {
                    return;
                }
                foreach (var item in foundInventories)
                {
                    int haveCount = playerInventory.CheckCount(new List<InventoryEx>() { item });
                    if (haveCount > 0)
                    {
                        FillWithItem(ref current, max, item, haveCount);
                        if (current >= max)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks slot indexes from current up to the formula's MaterialCount, placing one unit of
        /// itemEx in each empty slot until itemCount units are used. current is passed by reference
        /// so the next stack continues where this one stopped. Example: MaterialCount 3, slot 0
        /// filled, current 0, itemCount 2. Slot 0 is skipped, slots 1 and 2 get a unit, itemCount
        /// reaches 0 and current ends at 3, so AutoFill returns.
        /// </summary>
        private void FillWithItem(ref int current, int max, InventoryEx itemEx, int itemCount)
        {
            while (current < currentItem.MaterialCount)
            {
                if (materialDic[current] == null)
                {
                    SetMaterial(current, itemEx, true);
                    itemCount--;
                    current++;
                }
                else
                {
                    current++;
                }
                if (itemCount <= 0)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// Empties each slot of the current formula and hands every placed unit back to
        /// playerInventory.
        /// </summary>
        public void ReturnAllMaterials()
        {
            for (int i = 0; i < currentItem.MaterialCount; i++)
            {
                SetMaterial(i, null, true);
            }
        }

        /// <summary>
        /// Clears slots without returning their contents, so placed units stay taken from the
        /// inventory. It then builds an InventoryAction to Add one unit of the formula's ItemId and
        /// evaluates it with GetValue.
        /// </summary>
        public void SmeltFinish()
        {
            for (int i = 0; i < currentItem.MaterialCount; i++)
            {
                SetMaterial(i, null, false);
            }
            new InventoryAction()
            {
                inventoryId = currentItem.ItemId,
                count = 1,
                state = SetFlagAction.Method.Add
            }.GetValue();
        }

        public void OnMaterialClick(int idx)
        {
            OpenInventory?.Invoke(idx, currentItem);
        }

        public void OnMaterialCancel(int idx)
        {
            // Clearing through SetMaterial returns the slot's unit to the inventory.
            SetMaterial(idx, null, true);
        }

        public void OnMaterialSelect(int idx, RectTransform transform)
        {
            if (!materialDic.ContainsKey(idx))
            {
                return;
            }
            InventoryEx inventoryEx = materialDic[idx];
            object[] parameter = { transform, inventoryEx };
            ShowMaterialTip?.Invoke(parameter);
        }

        /// <summary>
        /// True only when no slot is empty. With no slots at all, as before any formula is clicked,
        /// the loop never runs and the result is true.
        /// </summary>
        public bool CheckMaterials()
        {
            bool canSmelt = true;
            foreach (var item in materialDic)
            {
                if (item.Value == null)
                {
                    canSmelt = false;
                    break;
                }
            }
            return canSmelt;
        }
    }
}
