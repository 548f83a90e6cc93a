/*
 * Describes a reforge entry read as a tab-delimited record, with columns ordered by FieldOrder
 * from 5 to 50. Each setter returns early when the value is unchanged and otherwise stores it and
 * raises OnPropertyChanged with the property's own name. Hurt, Effect and ReforgeMaterials rely on
 * converters to turn their column text into structured values.
 */
using FileHelpers;
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Flow;
using Fenratro.Data.Converter;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class ReforgeItem : Item
    {
        private string _itemId;
        [DisplayName("物品ID")]
        [FieldOrder(5)]
        public string ItemId
        {
            get => _itemId;
            set
            {
                // The comparison ignores case, so changing only the letter case of ItemId stores
                // nothing and raises no notification.
                if (string.Equals(_itemId, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _itemId = value;
                OnPropertyChanged(nameof(ItemId));
            }
        }

        private ReforgeType _type;

        [FieldOrder(10)]
        [DisplayName("重鍛分類")]
        public ReforgeType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        private string _quench;

        [FieldOrder(15)]
        [DisplayName("淬鍊名稱")]
        public string QuenchTitle
        {
            get => _quench;
            set
            {
                // The same case-insensitive comparison as ItemId: a case-only change to
                // QuenchTitle is ignored.
                if (string.Equals(_quench, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _quench = value;
                OnPropertyChanged(nameof(QuenchTitle));
            }
        }

        private int _weight;

        [FieldOrder(20)]
        [DisplayName("重量")]
        public int Weight
        {
            get => _weight;
            set
            {
                if (_weight == value)
                    return;
                _weight = value;
                OnPropertyChanged(nameof(Weight));
            }
        }

        private int _durability;

        [FieldOrder(25)]
        [DisplayName("耐久")]
        public int Durability
        {
            get => _durability;
            set
            {
                if (_durability == value)
                    return;
                _durability = value;
                OnPropertyChanged(nameof(Durability));
            }
        }

        /// <summary>
        /// Holds one int per HurtType, read from a single column by EnumIntArrayConverter.
        /// </summary>
        private EnumArray<HurtType, int> _hurt;

        [FieldOrder(30)]
        [DisplayName("傷害")]
        [FieldConverter(typeof(EnumIntArrayConverter<HurtType>))]
        public EnumArray<HurtType, int> Hurt
        {
            get => _hurt;
            set
            {
                // This is a reference comparison. Changing the existing array in place raises no
                // notification; only assigning another instance does.
                if (_hurt == value)
                    return;
                _hurt = value;
                OnPropertyChanged(nameof(Hurt));
            }
        }

        private List<string> _effect;

        [FieldOrder(40)]
        [DisplayName("初始效果")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Effect
        {
            get => _effect;
            set
            {
                // Reference comparison, as with Hurt: adding to the same list raises no
                // notification.
                if (_effect == value)
                    return;
                _effect = value;
                OnPropertyChanged(nameof(Effect));
            }
        }

        /// <summary>
        /// Maps string keys to int amounts, read from one column by StringDictionaryConverter.
        /// </summary>
        private Dictionary<string, int> _reforge;

        [FieldOrder(50)]
        [DisplayName("需求強化材料")]
        [FieldConverter(typeof(StringDictionaryConverter))]
        public Dictionary<string, int> ReforgeMaterials
        {
            get => _reforge;
            set
            {
                if (_reforge == value)
                    return;
                _reforge = value;
                OnPropertyChanged(nameof(ReforgeMaterials));
            }
        }
    }
}
