/*
 * Restricts the player's inventory to items usable in battle and turns a cell click into one of
 * three use events. Filter and ClickCell test the same three item cases in the same order, so the
 * kinds of item listed are the kinds a click can act on, and the first matching case wins. Using
 * the item is left to the event subscribers, and a false result from UseItemCondition blocks the
 * event.
 */
using System;
using Fenratro.Data;
using Fenratro.UI;
using UnityEngine;

namespace Fenratro.UI {
    public class BattleInventoryController : PlayerInventoryController {

        public event System.Action<InventoryEx> UseDrug;
        public event System.Action<InventoryEx> UseEquip;
        public event System.Action<InventoryEx> UseNormalItem;
        /// <summary>
        /// Checked once per click; with no subscriber every use is allowed. With several
        /// subscribers, Invoke on a Func delegate returns only the last subscriber's result.
        /// </summary>
        public event System.Func<bool> UseItemCondition;

        public BattleInventoryController(params IView<Inventory>[] view) : this(Game.PlayData.PlayerInventory) {
            InventoryTypeArray = new InventoryType[] { InventoryType.Medicine, InventoryType.Weapon };
        }

        public BattleInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view) {
        }

        /// <summary>
        /// Finds an item's category by dividing its type's enum value by 100, so all type values in
        /// the same hundreds group land in the same category. A Weapon group gives 1, a Medicine
        /// group gives 0, and any other group gives -1.
        /// </summary>
        protected override int MatchNewType(InventoryItem item) {
            int type = 0;
            switch ((InventoryType)((int)item.Type / 100)) {
                case InventoryType.Weapon:
                    type = 1;
                    break;
                case InventoryType.Medicine:
                    type = 0;
                    break;
                default:
                    type = -1;
                    break;
            }
            return type;
        }

        protected override bool Filter(InventoryEx itemEx) {
            InventoryItem item = itemEx.Item;
            if (item == null) {
                return false;
            }
            switch (item) {
                case NormalInventoryItem normalItem when (normalItem.Type == InventoryType.Drug_Medicine): {
                    return base.Filter(itemEx);
                }
                case EquipInventoryItem equipItem when (int)equipItem.Type / 100 <= 2: {
                    //武器跟戰鬥裝備
                    return base.Filter(itemEx);
                }
                case NormalInventoryItem normalItem when (normalItem.UseTIme == InventoryUseTime.Battle || normalItem.UseTIme == InventoryUseTime.All): {
                    //所有可以在戰鬥時使用的道具
                    return base.Filter(itemEx);
                }
            }

            return false;
        }

        public override void ClickCell(int index) {
            // A null entry is an empty cell, so clicking it does nothing.
            InventoryEx item = filterInventory[index];
            if (item == null) {
                return;
            }
            bool isUseCondition = UseItemCondition != null ? UseItemCondition.Invoke() : true;
            // Case order decides which event fires: a drug whose use time is also Battle or All
            // raises UseDrug, not UseNormalItem.
            switch (item.Item) {
                case NormalInventoryItem normalItem when (normalItem.Type == InventoryType.Drug_Medicine): {
                    if (isUseCondition) {
                        UseDrug?.Invoke(item);
                    }
                    break;
                }
                case EquipInventoryItem equipItem when (int)equipItem.Type / 100 <= 2: {
                    if (isUseCondition) {
                        UseEquip?.Invoke(item);
                    }
                    break;
                }
                case NormalInventoryItem normalItem when (normalItem.UseTIme == InventoryUseTime.Battle || normalItem.UseTIme == InventoryUseTime.All): {
                    if (isUseCondition) {
                        UseNormalItem?.Invoke(item);
                    }
                    break;
                }
            }
        }
    }
}
