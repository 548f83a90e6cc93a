/*
 * Describes one tab-delimited alchemy formula row: its category, the id of the item it produces,
 * and the materials it needs, read in FieldOrder sequence. Each setter returns early on an equal
 * value and otherwise raises a change notification.
 */
using Fenratro.Utility;
using System.Collections.Generic;
using FileHelpers;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class AlchemyFormulaItem : Item
    {
        AlchemyType m_type;
        string m_ItemId;
        Dictionary<string, int> m_Materials;

        [FieldOrder(5)]
        [DisplayName("分類")]
        public AlchemyType Type
        {
            get => m_type;
            set
            {
                if (m_type == value)
                {
                    return;
                }
                m_type = value;
                OnPropertyChanged("Type");
            }
        }

        [DisplayName("物品名稱")]
        [FieldOrder(10)]
        public string ItemId
        {
            get => m_ItemId;
            set
            {
                if (string.Equals(m_ItemId, value))
                {
                    return;
                }
                m_ItemId = value;
                OnPropertyChanged("ItemId");
            }
        }

        /// <summary>
        /// Maps material ids to required counts. The setter compares references, so assigning a new
        /// dictionary with the same contents still notifies.
        /// </summary>
        [FieldOrder(15)]
        [DisplayName("需求材料")]
        [FieldConverter(typeof(StringDictionaryConverter))]
        public Dictionary<string, int> Materials
        {
            get => m_Materials;
            set
            {
                if (m_Materials == value)
                {
                    return;
                }

                m_Materials = value;
                OnPropertyChanged("Materials");
            }
        }
    }
}
