/*
 * Store-side inventory for a character that trades with an opposite side. Spending in a
 * transaction comes out of this side's Money and is passed on through ChangeOtherSideMoney. The
 * price of an item moved out is reported through OnOppositeMoneyChange. Favorite checks use the
 * inherited favorites table by exact type or parent type, and each view refresh regroups the
 * filtered list with favorites first.
 */
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
    public abstract class CharacterStoreInventoryContorller : StoreInventoryController
    {
        public Action<int> OnOppositeMoneyChange;
        public Action<int> ChangeOtherSideMoney;

        public CharacterStoreInventoryContorller(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
        }

        protected override void ChangSelectMoney(int value)
        {
            OnOppositeMoneyChange?.Invoke(value);
        }

        /// <summary>
        /// Setting Money also fires OnMoneyChange, so this side's new balance is broadcast before
        /// the other side is told the amount.
        /// </summary>
        public virtual void Transaction(int value)
        {
            Money -= value;
            ChangeOtherSideMoney?.Invoke(value);
        }

        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            base.UpdateInventoryView(id, lastValue, value);
            DoOrder();
        }

        protected override bool IsFavoriteItem(int idx)
        {
            if (favorites.Count == 0)
            {
                return base.IsFavoriteItem(idx);
            }
            var itemEx = filterInventory[idx];
            return IsFavoriteItem(itemEx);
        }

        protected override bool IsFavoriteItem(InventoryEx itemEx)
        {
            if (itemEx == null)
            {
                return false;
            }
            // With no favorites set, every non-null item counts as wanted.
            if (favorites.Count == 0)
            {
                return true;
            }
            if (favorites[itemEx.Item.Type] > 0)
            {
                return true;
            }
            // Parent type is the type code divided by 100 with integer division, e.g. a type coded
            // 1203 falls back to slot 12.
            var parentType = (int)itemEx.Item.Type / 100;
            if (favorites[(InventoryType)parentType] > 0)
            {
                return true;
            }
            return false;
        }

        private void DoOrder()
        {
            List<InventoryEx> fList = new List<InventoryEx>();
            List<InventoryEx> nfList = new List<InventoryEx>();

            foreach (var item in filterInventory)
            {
                // Null slots are the padding at the end, so the scan stops at the first one; items
                // keep their relative order within each group.
                if (item == null) break;
                if (IsFavoriteItem(item)) fList.Add(item);
                else nfList.Add(item);
            }

            filterInventory.Clear();
            fList.ForEach(fitem =>
            {
                filterInventory.Add(fitem, fitem.Count);
            });
            nfList.ForEach(nfitem =>
            {
                filterInventory.Add(nfitem, nfitem.Count);
            });

            // Re-pad with null slots to whole rows and pages before telling the view the new
            // length.
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }
    }
}
