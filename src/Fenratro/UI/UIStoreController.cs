/*
 * Runs a trade screen between the player and an NPC entity through callbacks that the view
 * assigns. Four inventories are used: 0 for the player, 1 for the NPC, 2 for items the player is
 * giving and 3 for NPC items being taken. SetStoreEntiry must run first. It reads the NPC's
 * favorite levels and areas, hides the items the favorites exclude, and InitView then subscribes
 * to inventory events. Clicks move single units into or out of the staged lists and total their
 * prices, and CheckTransactionActive enables the barter and money buttons. Close returns staged
 * and hidden items and detaches the handlers.
 */
using UnityEngine;
using Artemis;
using Fenratro.Data;
using System.Collections.Generic;
using System;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.UI
{
    public class UIStoreController
    {
        public System.Action<int, string> SetMoneys { get; set; }
        public System.Action<int, string> SetSelectMoneys { get; set; }

        public List<Action<int>> OnInventorysChange { get; set; } = new List<Action<int>>();

        public List<Action<GameObject, InventoryEx>> UpdateItem { get; set; } = new List<Action<GameObject, InventoryEx>>();
        public List<Action<int, InventoryEx>> SelectItem { get; set; } = new List<Action<int, InventoryEx>>();


        private Entity entity;
        /// <summary>
        /// Favorites are read before NpcInventory is assigned because its setter filters by them.
        /// If the NpcObjectComponent data is missing, the method logs and returns before InitView.
        /// </summary>
        public void SetStoreEntiry(Entity e)
        {
            entity = e;

            var npc = entity.GetComponent<Features.NpcObjectComponent>()?.Npc;
            if (npc == null)
            {
                Logger.LogError("找不到該NPC的 ObjectComponent 的 NPC資料");
                return;
            }

            favorites = npc.FavoriteLevel;
            area = npc.Area;

            NpcInventory = entity.GetComponent<CharacterData>().Inventory;

            moneys[1] = entity.GetComponent<CharacterData>().Data[CharacterProperty.Money].Value;

            InitView();

        }

        /// <summary>
        /// Index 0 holds the player's money and index 1 the NPC's.
        /// </summary>
        List<int> moneys = new List<int>() { 0, 0 };
        /// <summary>
        /// Favorite level for each InventoryType. A key can be a category, which is item Type /
        /// 100, or an exact item type, and the code matches both.
        /// </summary>
        Utility.EnumArray<InventoryType, int> favorites = new Utility.EnumArray<InventoryType, int>();

        List<Area> area = new List<Area>();

        Inventory npcRemoveInventory = new Inventory();
        Inventory npcInventory = new Inventory();
        public Inventory NpcInventory
        {
            get => npcInventory;
            set
            {
                // Items whose category or exact type has a favorite above 3 are hidden, so the NPC
                // never offers them. They are collected first and removed afterwards, which keeps
                // the indexed loop from shifting; Close adds them back.
                npcInventory = value;
                foreach (var item in favorites)
                {
                    if (item.Value > 3)
                    {
                        var type = item.Key;
                        for (int i = 0; i < npcInventory.Count; i++)
                        {
                            int x = (int)npcInventory[i].Item.Type / 100;
                            if ((int)type == x || type == npcInventory[i].Item.Type)
                            {
                                npcRemoveInventory.Add(npcInventory[i], npcInventory[i].Count);
                            }
                        }
                    }
                }
                foreach (var item in npcRemoveInventory)
                {
                    npcInventory.Remove(item, item.Count);
                }
            }
        }
        int currentType = 0;
        public int
        CurrentType
        {
            get => currentType;
            set
            {
                // Changing the tab reports only the player list's count, so OnInventorysChange
                // must already have an entry 0.
                currentType = value;
                OnInventorysChange[0]?.Invoke(SortInventory.Count);
            }
        }
        public Inventory SortInventory
        {
            get
            {
                var inventory = new Inventory();
                // Builds a new list on every read. Tab n keeps items with Type / 100 equal to n +
                // 1, so tab 0 shows types 100 to 199.
                int type = currentType + 1;
                foreach (var item in playerInventory)
                {
                    if ((int)item.Item.Type / 100 == type)
                        inventory.Add(item, 1);
                }
                int count = inventory.Count;
                // Padding with null cells: 10 items get 6 nulls to make 16, and 18 items get 2
                // nulls to make 20, a multiple of 4. OnClickItem ignores these null cells.
                if (count < 16)
                {
                    for (int i = 0; i < 16 - count; i++)
                    {
                        inventory.Add(null, 1);
                    }
                }
                else
                {
                    int x = count % 4;
                    if (x != 0)
                    {
                        for (int i = 0; i < 4 - x; i++)
                        {
                            inventory.Add(null, 1);
                        }
                    }
                }
                return inventory;
            }
        }
        Inventory playerRemoveInventory = new Inventory();
        Inventory playerInventory = new Inventory();
        public Inventory PlayerInventory
        {
            get => playerInventory;
            set
            {
                // An item is hidden when its exact type has a favorite of 0 or less and its
                // category favorite is also 0 or less. Hidden items go to playerRemoveInventory
                // and Close restores them.
                playerInventory = value;
                foreach (var item in favorites)
                {
                    if (item.Value <= 0)
                    {
                        var type = item.Key;
                        for (int i = 0; i < playerInventory.Count; i++)
                        {
                            int x = (int)playerInventory[i].Item.Type / 100;
                            if (favorites[(InventoryType)x] <= 0 && type == playerInventory[i].Item.Type)
                            {
                                playerRemoveInventory.Add(playerInventory[i], playerInventory[i].Count);
                            }
                        }
                    }
                }
                foreach (var item in playerRemoveInventory)
                {
                    playerInventory.Remove(item, item.Count);
                }
            }
        }
        /// <summary>
        /// Filled in InitView as player, NPC, staged give and staged take, in that order.
        /// </summary>
        public List<Inventory> Inventorys { get; set; } = new List<Inventory>();
        /// <summary>
        /// Keeps the exact delegate instances so Close can unsubscribe them, because new lambdas
        /// would not match.
        /// </summary>
        List<EventHandler<Utility.EventBasedList<InventoryEx>.ItemChangeEventArgs>> itemChangedHandlers = new List<EventHandler<Utility.EventBasedList<InventoryEx>.ItemChangeEventArgs>>();
        List<Action<string, int, int>> itemCountChangedHandlers = new List<Action<string, int, int>>();
        private void InitView()
        {

            PlayerInventory = Game.PlayData.PlayerInventory;
            moneys[0] = Game.PlayData.Player.Data[CharacterProperty.Money].Value;

            Inventorys.Add(PlayerInventory);
            Inventorys.Add(NpcInventory);
            Inventorys.Add(new Inventory());
            Inventorys.Add(new Inventory());
            for (int i = 0; i < Inventorys.Count; i++)
            {
                // A copy of the loop variable gives each closure its own inventory index.
                int idx = i;
                EventHandler<Utility.EventBasedList<InventoryEx>.ItemChangeEventArgs> onItemChanged = (object sender, Utility.EventBasedList<InventoryEx>.ItemChangeEventArgs e) =>
                {
                    UpdateView(idx);
                };
                Action<string, int, int> onItemCountChanged = (string id, int lastValue, int value) =>
                {
                    UpdateView(idx);
                };
                itemChangedHandlers.Add(onItemChanged);
                itemCountChangedHandlers.Add(onItemCountChanged);
                Inventorys[i].ItemAdded += onItemChanged;
                Inventorys[i].ItemRemoved += onItemChanged;
                Inventorys[i].ItemCountChanged += onItemCountChanged;
                // Index 0 is not refreshed here; its count is pushed when CurrentType is set.
                if (i != 0)
                    UpdateView(idx);
            }

            for (int i = 0; i < moneys.Count; i++)
            {
                int idx = i;
                // SetMoneys is called without a null check, so the view must assign it before
                // SetStoreEntiry.
                SetMoneys.Invoke(idx, moneys[i].ToString());
            }

            CheckTransactionActive();
        }
        public void Close()
        {
            // Staged lists go back to their sources (2 to 0, 3 to 1) while the handlers are still
            // attached, so the views refresh. Hidden items are restored next, and the handlers are
            // detached last.
            for (int i = 2; i < Inventorys.Count; i++)
            {
                for (int j = 0; j < Inventorys[i].Count; j++)
                {
                    Inventorys[i - 2].Add(Inventorys[i][j], Inventorys[i][j].Count);
                }
                Inventorys[i].RemoveAll(item => { return true; });
            }
            foreach (var item in playerRemoveInventory)
            {
                PlayerInventory.Add(item, item.Count);
            }
            foreach (var item in npcRemoveInventory)
            {
                NpcInventory.Add(item, item.Count);
            }
            for (int i = 0; i < itemChangedHandlers.Count; i++)
            {
                Inventorys[i].ItemAdded -= itemChangedHandlers[i];
                Inventorys[i].ItemRemoved -= itemChangedHandlers[i];
                Inventorys[i].ItemCountChanged -= itemCountChangedHandlers[i];
            }
            itemChangedHandlers.Clear();
            itemCountChangedHandlers.Clear();
        }
        private void UpdateView(int idx)
        {
            Inventory inventory = null;
            // The player side counts the filtered, padded SortInventory, so for idx 0 cell indices
            // refer to that list and not to Inventorys[0].
            if (idx == 0)
                inventory = SortInventory;
            else
                inventory = Inventorys[idx];

            OnInventorysChange[idx]?.Invoke(inventory.Count);
        }
        private InventoryEx GetItemEx(int idx, int index)
        {
            if (idx == 0)
                return SortInventory[index];

            return Inventorys[idx][index];
        }
        public void OnUpdateItem(int idx, GameObject go, int index)
        {
            var itemEx = GetItemEx(idx, index);
            UpdateItem[idx]?.Invoke(go, itemEx);
        }
        public void OnSelectItem(int idx, int index)
        {
            var itemEx = GetItemEx(idx, index);
            SelectItem[idx]?.Invoke(index, itemEx);
        }

        /// <summary>
        /// Entry 0 is the sell-price value of the items the player gives (list 2), and entry 1 is
        /// the buy-price value of the NPC items taken (list 3).
        /// </summary>
        List<int> selectPrices = new List<int>() { 0, 0 };
        public void OnClickItem(int idx, int index)
        {
            var itemEx = GetItemEx(idx, index);
            if (itemEx == null) return;
            // Lists 0 and 2 use SellPrice and lists 1 and 3 use BuyPrice. With idx 0, one unit
            // moves to list 2 and selectPrices[0] rises. With idx 2, multiple is -1, so the unit
            // goes back to list 0 and selectPrices[0] falls.
            int price = ((idx + 2) % 2 == 0) ? itemEx.Item.SellPrice : itemEx.Item.BuyPrice;
            int multiple = 1;
            if (idx >= 2)
                multiple = -1;

            Inventorys[idx].Remove(itemEx, 1);
            Inventorys[idx + 2 * multiple].Add(itemEx, 1);


            // idx + (multiple - 1) maps 0 and 1 to themselves, and 2 and 3 to 0 and 1.
            selectPrices[idx + (multiple - 1)] += multiple * ComputeTotalPrice(itemEx, price);
            SetSelectMoneys?.Invoke(idx + (multiple - 1), selectPrices[idx + (multiple - 1)].ToString());
            CheckTransactionActive();
        }
        private int ComputeTotalPrice(InventoryEx itemEx, int price)
        {
            // The category favorite is used first, and the exact-type favorite replaces it when it
            // is 0 or less. A result of 0 keeps the base price; any other value goes through the
            // fm_store formula with price and multiple, floored. Without the formula the price is
            // 0.
            int x = (int)itemEx.Item.Type / 100;
            int multiple = favorites[(InventoryType)x];
            if (multiple <= 0)
                multiple = favorites[itemEx.Item.Type];
            if (multiple == 0)
                return price;

            var formula = Game.Data.Get<FormulaItem>("fm_store");
            var changePrice = 0f;
            if (formula != null)
                changePrice = formula.Evaluate(new Dictionary<string, int>() { { "price", price }, { "multiple", multiple } });
            return Mathf.FloorToInt(changePrice);
        }

        public Action<bool> SetItemTransactionIsActive;
        public Action<bool> SetMoneyTransactionIsActive;
        private void CheckTransactionActive()
        {
            bool isItemActive = false;
            bool isMoneyActive = false;
            // Barter needs both staged lists non-empty and the given value at least the taken
            // value, for example 50 against 30.
            if (Inventorys[2].Count != 0 && Inventorys[3].Count != 0 && selectPrices[0] >= selectPrices[1])
                isItemActive = true;
            // A money trade needs a nonzero Money favorite, or else player money at least the
            // taken value and NPC money at least the given value. In both cases one staged list
            // must also be empty.
            if (favorites[InventoryType.Money] != 0 || (moneys[0] >= selectPrices[1] && moneys[1] >= selectPrices[0]))
            {
                if (Inventorys[2].Count == 0 || Inventorys[3].Count == 0)
                    isMoneyActive = true;
            }

            SetItemTransactionIsActive?.Invoke(isItemActive);
            SetMoneyTransactionIsActive?.Invoke(isMoneyActive);
        }
        public void ItemTransactionClick()
        {
            int addFriendlyValue = 0;
            for (int i = 0; i < Inventorys.Count; i++)
            {
                if (i >= 2)
                {
                    // List 2 goes to the NPC (1) and list 3 goes to the player (0).
                    int idx = i == 2 ? 1 : 0;
                    for (int j = 0; j < Inventorys[i].Count; j++)
                    {
                        Inventorys[idx].Add(Inventorys[i][j], Inventorys[i][j].Count);

                        // Each staged entry the player gives adds 3 for every favorite above 3
                        // that matches its category or exact type, whatever the entry's count.
                        if (i == 2)
                        {
                            foreach (var key in favorites)
                            {
                                var type = key.Key;
                                if (key.Value > 3)
                                {
                                    int x = (int)Inventorys[i][j].Item.Type / 100;
                                    if ((int)type == x || type == Inventorys[i][j].Item.Type)
                                    {
                                        addFriendlyValue += 3;
                                    }
                                }
                            }
                        }
                        
                    }
                    Inventorys[i].RemoveAll(item => { return true; });
                }
            }
            if(addFriendlyValue > 0)
            {
                // The total is added to every area the NPC belongs to.
                foreach (var a in area)
                {
                    new SetAreaFriendlyAction
                    {
                        area = a,
                        value = addFriendlyValue,
                        method = SetFlagAction.Method.Add
                    }.GetValue();
                }
            }
            // Resets both running prices and their displays after the exchange.
            for (int i = 0; i < selectPrices.Count; i++)
            {
                selectPrices[i] = 0;
                SetSelectMoneys?.Invoke(i, selectPrices[i].ToString());
            }

        }
        public void MoneyTransactionClick()
        {
            // The net is given value minus taken value. With 50 given and 30 taken, the player
            // gains 20 and the NPC loses 20, both in the cached moneys and in the Money Base
            // stats.
            moneys[0] += -selectPrices[1] + selectPrices[0];
            moneys[1] += -selectPrices[0] + selectPrices[1];
            Game.PlayData.Player.Data[CharacterProperty.Money].Base += -selectPrices[1] + selectPrices[0];
            entity.GetComponent<CharacterData>().Data[CharacterProperty.Money].Base += -selectPrices[0] + selectPrices[1];

            for (int i = 0; i < moneys.Count; i++)
            {
                SetMoneys.Invoke(i, moneys[i].ToString());
            }

            ItemTransactionClick();

            CheckTransactionActive();
        }

    }
}
