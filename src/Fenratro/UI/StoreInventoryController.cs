/*
 * Base store inventory: keeps a money balance that broadcasts on each change, and moves clicked
 * items out of the model to the opposite side. A click on a slot is checked against the favorites
 * table; stacks open a count overlay, and single items are removed at once. Each move is priced by
 * Price and reported through ChangSelectMoney. ComputePrice applies a per-type multiplier through
 * the fm_store formula, with PriceOff as a subclass hook.
 */
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public abstract class StoreInventoryController : TypeInventoryController
    {
        public Action<int> OnMoneyChange;

        private int money;

        public int Money
        {
            set
            {
                // Every assignment fires OnMoneyChange, even when the value does not change.
                money = value;
                OnMoneyChange?.Invoke(money);
            }
            get
            {
                return money;
            }
        }

        public Action<InventoryEx> OpenOverlay;
        /// <summary>
        /// Price multiplier per item type or parent type; zero means no multiplier for that type.
        /// </summary>
        public EnumArray<InventoryType, int> favorites = new EnumArray<InventoryType, int>();
        public Action<InventoryEx, int> AddItemToOpposite;
        public Action<UIStore.TransactionType> ShowNpcWarning;

        private RectTransform lastTransform;
        /// <summary>
        /// Set by ClickCell and reused by RemoveCell to refresh the tip on that slot.
        /// </summary>
        private int clickIndex;

        protected bool isMoneyTransaction;

        public StoreInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
        }

        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            // The incoming arguments are not forwarded; the base always gets the defaults, and the
            // balance is broadcast again after the refresh.
            base.UpdateInventoryView("", 0, 0);
            OnMoneyChange?.Invoke(Money);
        }

        public virtual void RemoveCell(InventoryEx itemEx, int count = 1)
        {
            if (count == 0)
            {
                return;
            }

            // Total is unit price times count, e.g. 25 per item and 3 items gives 75.
            int price = Price(itemEx) * count;
            ChangSelectMoney(price);
            Model.Remove(itemEx, count);
            AddItemToOpposite?.Invoke(itemEx, count);

            // After removal the clicked slot may be empty or hold another item; the tip is hidden
            // or re-shown on the transform saved by SelectCell.
            InventoryEx itemEx2 = filterInventory[clickIndex];
            if (itemEx2 == null)
            {
                HideTip?.Invoke();
                return;
            }
            ShowTip?.Invoke(lastTransform, itemEx2);
        }

        public virtual int Price(InventoryEx itemEx)
        {
            return 0;
        }

        public override void ClickCell(int index)
        {
            var itemEx = filterInventory[index];
            if (itemEx == null)
            {
                return;
            }

            clickIndex = index;
            // Items this store does not want raise a warning instead of moving.
            if (!IsFavoriteItem(index))
            {
                ShowNpcWarning?.Invoke(UIStore.TransactionType.StoreNpcDontWant);
                return;
            }
            // Stacks open an overlay to choose a count; single items move at once with count 1.
            if (itemEx.Count > 1)
            {
                OpenOverlay?.Invoke(itemEx);
                return;
            }
            RemoveCell(itemEx);
        }

        public override void SelectCell(UIScrollCellBase cell, int index)
        {
            base.SelectCell(cell, index);
            lastTransform = cell.GetComponent<RectTransform>();
        }

        protected int ComputePrice(InventoryEx itemEx, int price)
        {
            // The parent type's multiplier is checked first, and the exact type is only used when
            // that is zero or less.
            var parent = (InventoryType)((int)itemEx.Item.Type / 100);
            var f = favorites[parent];
            if (f <= 0)
            {
                f = favorites[itemEx.Item.Type];
            }
            // A zero multiplier returns the price unchanged, without the formula.
            if (f == 0)
            {
                return price;
            }
            FormulaItem formula = Game.Data.Get<FormulaItem>("fm_store");

            int durability = 1;
            float value = 0;
            if (itemEx.Item.ParentType == InventoryType.Weapon || itemEx.Item.ParentType == InventoryType.Armor)
            {
                // Durability is only fed to the formula for weapons and armor; other items use 1.
                durability = itemEx.Durability;
            }

            // Without an fm_store formula, value stays 0 and the price comes out as 0.
            if (formula != null)
            {
                value = formula.Evaluate(
                    ("price", price),
                    ("multiple", f),
                    ("durability", durability));
            }

            value = PriceOff(value);
            // The result is rounded down, e.g. 74.9 becomes 74.
            return Mathf.FloorToInt(value);
        }

        /// <summary>
        /// Subclass hook to adjust the computed price; the default leaves it unchanged.
        /// </summary>
        protected virtual float PriceOff(float value) 
        {
            return value;
        }

        /// <summary>
        /// Hook called with each move's total price; the base does nothing.
        /// </summary>
        protected virtual void ChangSelectMoney(int value)
        {
        }
    }
}
