/*
 * Lists the items that may be smelted and reports a clicked one through SetMaterial before
 * closing. When a list of required materials is supplied, only items whose ItemId matches one of
 * them are shown. Otherwise an item must have one of the given types and exactly the given level.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using static Fenratro.Utility.Extensions;

namespace Fenratro.UI
{
    public class SmeltInventoryController : InventoryController
    {
        private List<InventoryType> typeFilter = new List<InventoryType>();
        private InventoryLevel levelFilter;

        private List<NormalInventoryItem> assignedMaterials = new List<NormalInventoryItem>();
        public Action<Sprite> SetMaterialImage;
        public Action<InventoryEx> SetMaterial;
        public Action Close;
        public SmeltInventoryController(Inventory model, List<InventoryType> types, InventoryLevel level,List<NormalInventoryItem> materials, params IView<Inventory>[] view)
            : base(model, view)
        {
            typeFilter = types;
            levelFilter = level;
            // The materials are copied into this controller's own list, so later additions to the
            // caller's list do not affect filtering. An argument without data leaves the list
            // empty.
            assignedMaterials.Clear();
            if(materials.HasData())
                assignedMaterials.AddRange(materials);
        }

        protected override bool Filter(InventoryEx itemEx)
        {
            // A null type list hides everything, even when materials are assigned.
            if (typeFilter == null) return false;

            if (assignedMaterials.HasData())
            {
                return assignedMaterials.Exists(item => item.Id.Equals(itemEx.ItemId));
            }
            else
            {
                InventoryType inventoryType = itemEx.Item.Type;
                InventoryLevel inventoryLevel = itemEx.Level;
                return typeFilter.Exists(t => t == inventoryType) && levelFilter == inventoryLevel;
            }
        }

        /// <summary>
        /// 點擊物品欄時
        /// </summary>
        /// <param name="index"></param>
        public override void ClickCell(int index)
        {
            HideTip?.Invoke();
            InventoryEx it = filterInventory[index];
            if (it == null) return;
            SetMaterial?.Invoke(it);
            Close?.Invoke();
        }
    }
}
