/*
 * Describes one smelting formula as a tab-delimited record. It holds the item ID, the material
 * category and level, how many materials are required, and an ID column paired by LinkTo with a
 * hidden list of specific materials.
 */
using FileHelpers;
using System.Collections.Generic;
using System;
using UnityEngine;
using Fenratro.Flow;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class SmeltFormulaItem : Item
    {
        private string m_ItemId;
        private InventoryType m_Type;
        private InventoryLevel m_MaterialLevel;
        private int m_MaterialCount;

        [FieldOrder(5), DisplayName("物品ID")]
        public string ItemId
        {
            get => m_ItemId;
            set
            {
                if (string.Equals(m_ItemId, value, StringComparison.Ordinal))
                {
                    return;
                }
                m_ItemId = value;
                OnPropertyChanged(nameof(ItemId));
            }
        }


        [FieldOrder(10), DisplayName("材料分類")]
        public InventoryType Type
        {
            get => m_Type;
            set
            {
                if (m_Type == value)
                {
                    return;
                }
                m_Type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        [FieldOrder(15), DisplayName("材料階級")]
        public InventoryLevel MaterialLevel
        {
            get => m_MaterialLevel;
            set
            {
                if (m_MaterialLevel == value)
                {
                    return;
                }
                m_MaterialLevel = value;
                OnPropertyChanged(nameof(MaterialLevel));
            }
        }

        [FieldOrder(20), DisplayName("需求材料數量")]
        public int MaterialCount
        {
            get => m_MaterialCount;
            set
            {
                if (m_MaterialCount == value)
                {
                    return;
                }
                m_MaterialCount = value;
                OnPropertyChanged(nameof(MaterialCount));
            }
        }


        /// <summary>
        /// A plain field, so no change notification. LinkTo names AssignedMaterials as the list
        /// this ID column pairs with.
        /// </summary>
        [FieldOrder(30), DisplayName("限定的材料"), LinkTo(nameof(AssignedMaterials))]
        public string AssignedMaterialsId;

        /// <summary>
        /// FieldHidden keeps the list out of the parsed columns; this class never assigns it.
        /// </summary>
        [FieldHidden, Filter]
        public List<NormalInventoryItem> AssignedMaterials;

    }

} // namespace Fenratro.Data
