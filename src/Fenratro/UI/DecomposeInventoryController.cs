/*
 * Lets the player pick equipment to break down into forge materials for a money fee. ClickCell
 * toggles picks by cell index and recomputes the fee. DecomposeSeletedItems checks the picks and
 * the player's money, then asks for confirmation through a dialog. On confirm, DecomposeEvent
 * removes the picked stacks, charges the fee, adds the returned materials and reorders the list.
 * The fee and a cached copy of the money live in decomposeCost and haveMoey, and IniMoney must
 * seed them before any picks are costed.
 */
using System.Collections.Generic;
using System.Linq;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI {

    public class DecomposeInventoryController : PlayerInventoryController {

        public System.Action<int> RefreshCells;

        public System.Action<int> UpdateTotalCost;
        public System.Action<int> UpdateHaveMoney;
        public System.Action<Color> UpdateDecomposeCostColor;
        public System.Action<bool> ShowDecomposeSelectedButton;
        public System.Action<Dictionary<InventoryEx, int>> ShowDecomposeResult;
        /// <summary>
        /// Keyed by position in filterInventory rather than by item, so it has to be emptied before
        /// DoOrder moves items to new positions.
        /// </summary>
        private Dictionary<int, InventoryEx> SelectItems = new Dictionary<int, InventoryEx>();
        private int decomposeCost;
        /// <summary>
        /// Cached money, read in IniMoney and lowered locally after each decompose; it is not
        /// reread from the player data in between.
        /// </summary>
        private int haveMoey;

        public DecomposeInventoryController(Inventory model, params IView<Inventory>[] view) : base(model) {
            currentType = 0;
            InventoryTypeArray = new InventoryType[] { InventoryType.Weapon_Armor };
        }

        /// <summary>
        /// UpdateTotalCost and UpdateHaveMoney are called here without a null check, so both must
        /// be assigned before this runs.
        /// </summary>
        public void IniMoney() {
            decomposeCost = 0;
            UpdateTotalCost(decomposeCost);
            haveMoey = Game.PlayData.Player.Data[CharacterProperty.Money].Value;
            UpdateHaveMoney(haveMoey);
        }

        public override void ClickCell(int index) {
            HideTip?.Invoke();
            InventoryEx item = filterInventory[index];
            if (item == null) {
                return;
            }

            inventoryEx = item;
            // Clicking the same cell a second time removes it from the selection.
            if (SelectItems.ContainsKey(index)) {
                SelectItems.Remove(index);
            }
            else {
                SelectItems.Add(index, inventoryEx);
            }

            ComputeDecomposeCosts(SelectItems);

            UpdateView?.Invoke(filterInventory.Count);
        }

        public override void UpdateCell(UIScrollCellBase cell, int index) {
            object[] v = null;
            InventoryEx item = filterInventory[index];
            Sprite image = null;
            string name = string.Empty;
            bool isNew = false;
            bool isSelected = false;
            // A null padding cell is drawn with no sprite, an empty name and both flags false.
            if (item != null) {
                image = GetItemSprite(index);
                name = item.Item.Name;
                isNew = item.IsNew;
                isSelected = SelectItems.ContainsKey(index);
            }

            v = new object[] { image, name, isNew, isSelected };
            cell.SetCellView(v);
        }

        public void DecomposeSeletedItems() {
            string title = string.Empty;
            string context = string.Empty;
            System.Action<bool> dialogEvent = null;
            // Each of the three outcomes shows a dialog: nothing picked, a fee above the cached
            // money, or a confirm prompt. Only the last dialog's callback does any work, and only
            // when the player confirms.
            if (SelectItems.Count <= 0) {
                title = stringTableController.GetValue("UIDecompose3");
                context = stringTableController.GetValue("UIDecomposeDialog3");
                dialogEvent = (confirm) => {
                    return;
                };
                Game.UI.ShowDialog(title, context, dialogEvent,false);
                return;
            }

            // A fee exactly equal to the money on hand is allowed, which matches the colour rule
            // in ComputeDecomposeCosts.
            if (haveMoey < decomposeCost) {
                title = stringTableController.GetValue("UIDecompose3");
                context = string.Format(stringTableController.GetValue("UIDecomposeDialog2"), decomposeCost);
                dialogEvent = (confirm) => {
                    return;
                };
                Game.UI.ShowDialog(title, context, dialogEvent, false);
                return;
            }

            title = stringTableController.GetValue("UIDecompose3");
            context = string.Format(stringTableController.GetValue("UIDecomposeDialog1"), decomposeCost);
            dialogEvent = (confirm) => {
                if (confirm) {
                    DecomposeEvent();
                }
            };
            Game.UI.ShowDialog(title, context, dialogEvent, false);
        }

        private void DecomposeEvent() {
            Dictionary<string, int> materialsDic = new Dictionary<string, int>();

            foreach (KeyValuePair<int, InventoryEx> item in SelectItems) {
                // Forged items return the materials they were forged from; other items fall back
                // to the equipment's BaseMaterials.
                if (item.Value.ForgeMaterials.Count > 0) {
                    foreach (KeyValuePair<string, int> kvp in item.Value.ForgeMaterials) {
                        if (!kvp.Key.IsNullOrEmpty()) {
                            // Each material comes back as half its amount, rounded up: 5 gives 2 +
                            // 1 = 3, 4 gives 2, and 1 gives 1.
                            int count = kvp.Value / 2 + kvp.Value % 2;
                            
                            if (!materialsDic.ContainsKey(kvp.Key)) {
                                materialsDic.Add(kvp.Key, 0);
                            }
                            materialsDic[kvp.Key] += count;
                        }
                    }
                }
                else {
                    var item2 = item.Value.Item as EquipInventoryItem;
                    // With no BaseMaterials the error is logged and no materials are returned, but
                    // the item is still removed below.
                    if (item2.BaseMaterials == null) {
                        Logger.LogError(item2.Id + " : " + item2.Name + "非鍛造出來的，也沒有定義拆解後的材料，請填表！");
                    }
                    else {
                        if (item2.BaseMaterials.Count > 0) {
                            foreach (KeyValuePair<string, int> kvp in item2.BaseMaterials) {
                                if (!kvp.Key.IsNullOrEmpty()) {
                                    int count = kvp.Value / 2 + kvp.Value % 2;
                                    if (!materialsDic.ContainsKey(kvp.Key)) {
                                        materialsDic.Add(kvp.Key, 0);
                                    }
                                    materialsDic[kvp.Key] += count;
                                }
                            }
                        }
                    }
                }

                // Removes the whole stack, not a single unit.
                Model.Remove(item.Value, item.Value.Count);
            }

            // Only the local cache is lowered here; the player's stored money goes through a
            // SetMoneyAction with the Sub method.
            haveMoey -= decomposeCost;
            SetMoneyAction addMoney = new SetMoneyAction {
                method = SetFlagAction.Method.Sub,
                value = decomposeCost
            };
            addMoney.GetValue();
            // Friendliness with the 鐵匠舖 area rises by one per hundred of fee, rounded up: a fee of
            // 250 gives 2.5, so 3.
            Game.PlayData.AreaFriendly[Area.鐵匠舖] += Mathf.CeilToInt(decomposeCost * 0.01f);

            decomposeCost = 0;
            UpdateTotalCost(decomposeCost);
            UpdateHaveMoney(haveMoey);

            SoundEffect se = new SoundEffect("DecomposeFinish");
            se.PlayOnce();

            Dictionary<InventoryEx, int> showResult = new Dictionary<InventoryEx, int>();
            foreach (KeyValuePair<string, int> item in materialsDic) {
                // Material ids with no InventoryItem in the game data are skipped, so they are
                // neither added nor shown.
                InventoryItem material = Game.Data.Get<InventoryItem>(item.Key);
                if (material != null) {
                    InventoryEx ie = new InventoryEx { ItemId = material.Id };
                    Model.Add(ie, item.Value);
                    if (!showResult.ContainsKey(ie)) {
                        showResult.Add(ie, 0);
                    }
                    showResult[ie] = item.Value;
                }
            }

            ShowDecomposeResult?.Invoke(showResult);

            materialsDic.Clear();
            SelectItems.Clear();

            DoOrder();

            // After the reorder, the first null slot marks the first empty cell, and only that
            // index is passed to RefreshCells.
            for (int i = 0; i < filterInventory.Count; i++) {
                if (filterInventory[i] == null) {
                    RefreshCells?.Invoke(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Only type groups 1 and 2 qualify, minus Jewelry_Armor and Fashion_Armor. Qualifying
        /// items go to category 0, the single entry in InventoryTypeArray, and everything else goes
        /// to -1.
        /// </summary>
        protected override int MatchNewType(InventoryItem item) {
            int t = (int)item.Type / 100;
            if (t == 1 || t == 2) {
                return (item.Type != InventoryType.Jewelry_Armor && item.Type != InventoryType.Fashion_Armor) ? 0 : -1;
            }
            return -1;
        }

        private void ComputeDecomposeCosts(Dictionary<int, InventoryEx> dic) {
            List<InventoryEx> list = dic.Values.ToList();
            decomposeCost = ComputeDecomposeCosts(list);
            UpdateTotalCost?.Invoke(decomposeCost);
            // The fee turns red when it exceeds the cached money; otherwise it shows a fixed
            // yellow made from 232, 193 and 10 on a 0 to 255 scale.
            if (decomposeCost > haveMoey) {
                UpdateDecomposeCostColor?.Invoke(Color.red);
            }
            else {
                UpdateDecomposeCostColor?.Invoke(new Color(232f / 255f, 193f / 255f, 10f / 255f));
            }
        }

        /// <summary>
        /// Each item's SellPrice goes through the fm_decompose formula and then PriceOff. The float
        /// total is rounded only once, at the end, and Mathf.RoundToInt sends an exact .5 to the
        /// even integer, so 12.5 becomes 12.
        /// </summary>
        private int ComputeDecomposeCosts(List<InventoryEx> list) {
            float returnCost = 0;

            foreach (InventoryEx item in list) {
                float value = GetFormulaValue(item.Item.SellPrice);
                value = PriceOff(value);
                returnCost += value;
            }

            return Mathf.RoundToInt(returnCost);
        }

        /// <summary>
        /// 價錢打折
        /// </summary>
        protected float PriceOff(float value) {
            // Checks two blackboard entries whose names are GameConfig.AchievementTitle followed
            // by Area101_80 or Area101_90. An entry of 1 on the first gives 20 percent off (100
            // becomes 80); otherwise an entry of 1 on the second gives 10 percent off. The second
            // check runs only when the first fails, so the two discounts never stack.
            float returnValue = value;

            string casVar = GameConfig.AchievementTitle + "Area" + 101 + "_80";
            if (Game.Blackboard.GetEntry<int>(casVar) == 1) {
                returnValue *= 0.8f;
            } else {
                casVar = GameConfig.AchievementTitle + "Area" + 101 + "_90";
                if (Game.Blackboard.GetEntry<int>(casVar) == 1) {
                    returnValue *= 0.9f;
                }
            }

            if (returnValue != value) {
                Logger.Log("有打折喔：原價" + value + "  特價：" + returnValue);
            }
            

            return returnValue;
        }

        public override void DoOrder() {
            List<InventoryEx> newList = new List<InventoryEx>();
            List<InventoryEx> list = new List<InventoryEx>();
            // The first null is treated as the start of the padding.
            foreach (InventoryEx item in filterInventory) {
                if (item == null) {
                    break;
                }
                if (item.IsNew) {
                    newList.Add(item);
                }
                else {
                    list.Add(item);
                }
            }
            // Rebuilds the list with new items first, each group ordered by Durability from
            // highest to lowest, then pads it with nulls through SupplementNull using the page and
            // line sizes.
            filterInventory.Clear();
            if (newList.Count > 0) {
                newList.OrderByDescending(x => x.Durability).ForEach(item => {
                    filterInventory.Add(item, 1);
                });
            }

            if (list.Count > 0) {
                list.OrderByDescending(x => x.Durability).ForEach(item => {
                    filterInventory.Add(item, 1);
                });
            }
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }

        private float GetFormulaValue(int price) {
            FormulaItem f = Game.Data.Get<FormulaItem>("fm_decompose");
            float returnValue = 0;
            // If there is no fm_decompose formula, every price maps to 0 and the whole fee becomes
            // 0.
            if (f != null) {
                returnValue = f.Evaluate(
                    new Dictionary<string, int>() {
                            { "price", price }
                    });
            }
            return returnValue;
        }
    }
}
