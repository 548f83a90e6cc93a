/*
 * Lists the player's items that can be reforged under a single Weapon entry, and passes a clicked
 * item to SetItemImage before closing.
 */
using System;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class ReforgeInventoryController : PlayerInventoryController
    {
        public Action<InventoryEx> SetItemImage;
        public Action Close;
        public ReforgeInventoryController(Inventory model, params IView<Inventory>[] view)
            : base(model, view)
        {
            currentType = 0;
            InventoryTypeArray = new InventoryType[] { InventoryType.Weapon };
        }
        protected override int MatchNewType(InventoryItem item)
        {
            // Only items in hundreds group 1 with level Special map to entry 0; every other item
            // returns -1.
            int tableType = (int)item.Type / 100;
            if (tableType == 1 && item.Level == InventoryLevel.Special)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        public override void ClickCell(int index)
        {
            HideTip?.Invoke();
            InventoryEx it = filterInventory[index];
            // Padding cells and entries without item data are ignored.
            if (it == null || it.Item == null) return;
            SetItemImage?.Invoke(it);
            Close?.Invoke();
        }
    }
}
