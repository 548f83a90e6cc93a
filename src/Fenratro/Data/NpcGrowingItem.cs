/*
 * Describes one tab-delimited row of NPC growth settings: an experience percentage, a
 * manual-learning flag, a level cap and the per-level property gains. It is plain data. Each
 * setter raises a property-change notification only when the new value differs from the stored
 * one.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NpcGrowingItem : Item
    {
        [DisplayName("經驗值比例 %")]
        [FieldOrder(5)]
        public int ExpPercentage
        {
            get { return expPercentage; }
            set
            {
                if (expPercentage == value) return;
                expPercentage = value;
                OnPropertyChanged("ExpPercentage");
            }
        }
        private int expPercentage;

        /// <summary>
        /// Stored as a raw int with no range check, so any value other than the two described in
        /// the display label passes through unchanged.
        /// </summary>
        [DisplayName("手動學感悟 (0會自動學,1會留給手動學)")]
        [FieldOrder(10)]
        public int ManualLearnTalent
        {
            get { return manualLearnTalent; }
            set
            {
                if (manualLearnTalent == value) return;
                manualLearnTalent = value;
                OnPropertyChanged("ManualLearnTalent");
            }
        }
        private int manualLearnTalent;


        [DisplayName("等級上限")]
        [FieldOrder(15)]
        public int MaxLevel
        {
            get { return maxLevel; }
            set
            {
                if (maxLevel == value) return;
                maxLevel = value;
                OnPropertyChanged("MaxLevel");
            }
        }
        private int maxLevel;

        /// <summary>
        /// Holds one int per CharacterProperty, read from a single column by EnumIntArrayConverter,
        /// and the setter's == compares instances rather than contents.
        /// </summary>
        [DisplayName("每升一級時增加的能力")]
        [FieldOrder(20)]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Property
        {
            get { return property; }
            set
            {
                if (property == value) return;
                property = value;
                OnPropertyChanged("Property");
            }
        }
        private EnumArray<CharacterProperty, int> property;
    }
}
