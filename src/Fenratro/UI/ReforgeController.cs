/*
 * Holds the state behind the reforge screen and drives the view through public delegate fields.
 * SetItem picks an item and checks that reforge data exists for its ItemId. UpdateDetails clones
 * the item into tempItem, ApplyFormulaToItem overwrites the clone's stats from the matching
 * ReforgeItem and fills materialList, and ShowDetails sends the preview together with material
 * counts. StartReforge must follow UpdateDetails for the same type, because it checks and consumes
 * materialList and adds tempItem after a confirmation dialog. ResetData clears the selection and
 * hides the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    public class ReforgeController
    {
        /// <summary>
        /// 重鍛材料清單
        /// </summary>
        private Dictionary<string, int> materialList = new Dictionary<string, int>();

        /// <summary>
        /// 所有重鍛材料清單
        /// </summary>
        private List<ReforgeItem> reforgeItemList = new List<ReforgeItem>();

        private IDataProvider dataManager;

        /// <summary>
        /// Item chosen through SetItem. Previews are built from it.
        /// </summary>
        private InventoryEx currentItem;

        /// <summary>
        /// Copy of currentItem with a formula applied. This object is added to the inventory when a
        /// reforge is confirmed.
        /// </summary>
        private InventoryEx tempItem;

        /// <summary>
        /// Receives the current item, the preview item and the material rows. The preview is null
        /// when only the current item is shown. Each row holds an InventoryEx with just an ItemId,
        /// the required count and an enough flag, and the rows are null when there are no
        /// materials.
        /// </summary>
        public Action<InventoryEx, InventoryEx, List<object[]>> SetItemDetails;

        public Action<bool> ShowDetailsAction;

        public Action<bool> ShowButtonsAction;

        public Action<bool> ShowNoReforgeText;

        public Action<InventoryEx, Sprite> OpenReforgeResult;

        /// <summary>
        /// Takes a button index from 0 to 2 and whether that button can be pressed.
        /// </summary>
        public Action<int, bool> SetButtonInteractable;

        /// <summary>
        /// Reads every ReforgeItem entry once. Later lookups only filter this list.
        /// </summary>
        public ReforgeController(IDataProvider data)
        {
            dataManager = data;
            LoadFormulas();
        }

        private void LoadFormulas()
        {
            var db = dataManager.Get<ReforgeItem>();
            if (db.HasData())
            {
                foreach (var iter in db)
                {
                    reforgeItemList.Add(iter.Value);
                }
            }
        }

        /// <summary>
        /// With null, all three panels are hidden. With an item that has reforge data, its current
        /// stats and the buttons are shown, and all three types are enabled except the one already
        /// applied; a ReforgeType of -1 means none. Otherwise only the no-reforge text is shown.
        /// </summary>
        public void SetItem(InventoryEx itemEx)
        {
            currentItem = itemEx;
            if (currentItem == null)
            {
                ShowDetailsAction?.Invoke(false);
                ShowButtonsAction?.Invoke(false);
                ShowNoReforgeText?.Invoke(false);
                return;
            }

            if (CanReforge())
            {
                ShowDetails(itemEx, null, true);
                ShowButtonsAction?.Invoke(true);
                ShowNoReforgeText?.Invoke(false);
                SetButtonInteractable?.Invoke(0, true);
                SetButtonInteractable?.Invoke(1, true);
                SetButtonInteractable?.Invoke(2, true);
                if (currentItem.ReforgeType != -1)
                {
                    SetButtonInteractable?.Invoke(currentItem.ReforgeType, false);
                }
            }
            else
            {
                ShowDetailsAction?.Invoke(false);
                ShowButtonsAction?.Invoke(false);
                ShowNoReforgeText?.Invoke(true);
            }
        }

        /// <summary>
        /// True when at least one ReforgeItem has the current item's ItemId. currentItem must be
        /// set.
        /// </summary>
        private bool CanReforge()
        {
            return reforgeItemList.Where(item => item.ItemId == currentItem.ItemId).ToList().HasData();
        }

        /// <summary>
        /// 顯示預計重鑄後的能力
        /// </summary>
        /// <param name="type">重鍛類型</param>
        public void UpdateDetails(ReforgeType type)
        {
            if (currentItem == null)
            {
                return;
            }

            tempItem = currentItem.Clone(true);
            ApplyFormulaToItem(type);
            ShowDetails(tempItem, materialList);
        }

        /// <summary>
        /// 套用重鑄公式
        /// </summary>
        /// <param name="type">Type.</param>
        public void ApplyFormulaToItem(ReforgeType type)
        {
            // A match needs both the ItemId and the type. With no match, an error is logged and
            // the current item is shown instead.
            var item = reforgeItemList.Where(x => x.ItemId == tempItem.ItemId && x.Type == type).FirstOrDefault();
            if (item == null)
            {
                Logger.LogError($"找不到Type = {type}的重鍛資料");
                ResetDetails();
                return;
            }

            // Stats are replaced, not added to. Durability is set full to the formula's value, and
            // a null Effect list becomes an empty one.
            tempItem.QualityTitle = item.QuenchTitle;
            tempItem.Weight = item.Weight;
            tempItem.MaxDurability = item.Durability;
            tempItem.Durability = item.Durability;
            tempItem.Hurt = item.Hurt;
            tempItem.EffectId = item.Effect ?? new List<string>();
            // materialList is rebuilt for each formula from ReforgeMaterials, which maps item Ids
            // to required counts.
            materialList.Clear();
            item.ReforgeMaterials.ForEach(v => { materialList.Add(v.Key, v.Value); });
        }

        /// <summary>
        /// 重設屬性為原始排列
        /// </summary>
        public void ResetDetails()
        {
            // Shows the current item alone, with no preview and no materials. Does nothing when no
            // item is set.
            if (currentItem != null)
            {
                ShowDetails(currentItem, null, true);
            }
        }

        /// <summary>
        /// 顯示重鑄後的屬性
        /// </summary>
        private void ShowDetails(InventoryEx itemEx, Dictionary<string, int> materials, bool isCurrent = false)
        {
            // When isCurrent is set, itemEx and materials are ignored and currentItem is shown
            // alone.
            if (isCurrent)
            {
                SetItemDetails?.Invoke(currentItem, null, null);
                ShowDetailsAction?.Invoke(true);
                return;
            }

            // With no materials, the preview is shown without material rows.
            if (!materials.HasData())
            {
                SetItemDetails?.Invoke(currentItem, itemEx, null);
            }
            else
            {
                List<object[]> dataList = new List<object[]>();
                foreach (var iter in materials)
                {
                    var data = new InventoryEx()
                    {
                        ItemId = iter.Key
                    };
                    // Example: a row that needs 3 of an item while 2 are held gets enough = false.
                    var enough = GetItemCount(iter.Key) >= iter.Value;
                    object[] obj = new object[] { data, iter.Value, enough };
                    dataList.Add(obj);
                }

                SetItemDetails?.Invoke(currentItem, itemEx, dataList);
            }

            ShowDetailsAction?.Invoke(true);
        }

        /// <summary>
        /// 查詢玩家身上素材數量
        /// </summary>
        /// <returns>The all item count.</returns>
        private int GetItemCount(string itemId)
        {
            // Adds up, through the inventory's CheckCount, all non-null inventory entries with the
            // given ItemId.
            var inventory = Game.PlayData.PlayerInventory;
            var list = inventory.FindAll(x => x != null && x.ItemId == itemId);
            return inventory?.CheckCount(list) ?? 0;
        }

        /// <summary>
        /// 開始進行重鍛
        /// </summary>
        /// <param name="type">重鍛類型</param>
        public void StartReforge(ReforgeType type)
        {
            /******素材檢查******/
            bool canStart = true;
            // Fails on the first material whose held count is below its requirement. An empty
            // materialList passes.
            if (materialList.HasData())
            {
                foreach (var iter in materialList)
                {
                    if (GetItemCount(iter.Key) < iter.Value)
                    {
                        canStart = false;
                        break;
                    }
                }
            }

            // Shows the missing-materials message and stops without changing anything.
            if (!canStart)
            {
                var content = dataManager.GetString("UIReforgeNoMaterials");
                Game.UI.ShowDialog(string.Empty, content);
                return;
            }

            /******檢查通過******/

            if (currentItem.ReforgeType != -1)
            {
                // An item that has already been reforged gets a change-reforge confirmation
                // instead. Confirming swaps the item the same way, but this path does not raise
                // ReforgeComplete.
                var content = dataManager.GetString("UIReforgeChangeReforge");
                Action<bool> confirm = (isConfirm) =>
                {
                    if (isConfirm)
                    {
                        //刪除原始物品
                        Game.PlayData.PlayerInventory.Remove(currentItem, 1);
                        //加入重鍛完畢的物品
                        tempItem.ReforgeType = (int)type;
                        // tempItem, with its ReforgeType set to the chosen type, takes the place
                        // of one unit of the original item.
                        Game.PlayData.PlayerInventory.Add(tempItem, 1);

                        RemoveMaterials();
                        OpenReforgeResult?.Invoke(tempItem, tempItem.Item.Icon);
                    }
                };
                Game.UI.ShowDialog(string.Empty, content, confirm, false);
                return;
            }

            // The text is formatted with the localized name looked up as ReforgeType followed by
            // the type number, for example ReforgeType2.
            var str = dataManager.GetString("UIReforgeStart");
            str = string.Format(str, dataManager.GetString("ReforgeType" + (int)type));

            Action<bool> openAction = isConfirm =>
            {
                if (isConfirm)
                {
                    //刪除原始物品
                    Game.PlayData.PlayerInventory.Remove(currentItem, 1);
                    //加入重鍛完畢的物品
                    tempItem.ReforgeType = (int)type;
                    Game.PlayData.PlayerInventory.Add(tempItem, 1);

                    RemoveMaterials();
                    OpenReforgeResult?.Invoke(tempItem, tempItem.Item.Icon);
                    // Only this first-time path raises ReforgeComplete with the item's Id.
                    Game.PlayData.OnEvent(BattleEventType.ReforgeComplete, tempItem.ItemId);
                }
            };

            Game.UI.ShowDialog(string.Empty, str, openAction, false);
        }

        /// <summary>
        /// 移除使用的素材
        /// </summary>
        private void RemoveMaterials()
        {
            // Removes each required count by ItemId, using an InventoryEx that carries only the
            // Id. The counts were checked in StartReforge before the dialog opened.
            if (materialList.HasData())
            {
                foreach (var iter in materialList)
                {
                    var item = new InventoryEx()
                    {
                        ItemId = iter.Key
                    };
                    Game.PlayData.PlayerInventory.Remove(item, iter.Value);
                }
            }
        }

        /// <summary>
        /// Clears both items and returns the buttons and panels to their start state: all buttons
        /// enabled and all panels hidden. materialList is kept until the next formula is applied.
        /// </summary>
        public void ResetData()
        {
            currentItem = tempItem = null;
            SetButtonInteractable?.Invoke(0, true);
            SetButtonInteractable?.Invoke(1, true);
            SetButtonInteractable?.Invoke(2, true);

            ShowDetailsAction?.Invoke(false);
            ShowButtonsAction?.Invoke(false);
            ShowNoReforgeText?.Invoke(false);
        }
    }
}
