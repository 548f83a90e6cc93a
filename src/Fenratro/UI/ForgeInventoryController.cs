/*
 * Lists the items that can serve as forge materials and reports a clicked one to its listener
 * before closing. Filter accepts an item whose type matches one of the supplied material types,
 * either exactly or by its hundreds group.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public class ForgeInventoryController : InventoryController
    {
        private List<InventoryType> materials = new List<InventoryType>();
        public Action<Sprite> SetMaterialImage;
        public Action<InventoryEx> SetMaterial;
        public Action Close;
        public ForgeInventoryController(Inventory model, List<InventoryType> material, params IView<Inventory>[] view)
            : base(model, view)
        {
            materials = material;
        }
        protected override bool Filter(InventoryEx itemEx)
        {
            if (materials == null) return false;
            for (int i = 0; i < materials.Count; i++)
            {
                InventoryType inventoryType = itemEx.Item.Type;
                // Integer division gives the type's hundreds group: a type value of 205 yields 2,
                // so a material entry whose value is 2 accepts every 2xx type.
                int tableType = (int)inventoryType / 100;
                if (inventoryType == materials[i] || tableType == (int)materials[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 點擊物品欄時
        /// </summary>
        /// <param name="index"></param>
        public override void ClickCell(int index)
        {
            HideTip?.Invoke();
            var it = filterInventory[index];
            // Empty padding cells hold null, so clicking them does nothing.
            if (it == null) return;
            SetMaterial?.Invoke(it);
            Close?.Invoke();
        }
    }
}
