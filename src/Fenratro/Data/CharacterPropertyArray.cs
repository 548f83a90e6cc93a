/*
 * Keeps per-enum arrays of character data whose changes can be observed. CharacterPropertyArray
 * holds one Property per CharacterProperty value and forwards each Property's PropertyChanged to
 * OnValueChanged along with that slot's enum key. CharacterEquipArray holds items per EquipType
 * and adds up a total weight.
 */
using UnityEngine;

using MessagePack;
using Fenratro.Data.Converter;
using Fenratro.Utility;

namespace Fenratro.Data
{
    //屬性
    [MessagePackFormatter(typeof(CharacterPropertyArrayFormatter))]
    [Newtonsoft.Json.JsonConverter(typeof(CharacterPropertyArrayJsonConverter))]
    public class CharacterPropertyArray : EventBasedEnumArray<CharacterProperty, Property>
    {
        public override Property this[int index]
        {
            get => base[index];
            set
            {
                // The positional indexer converts the index into the enum key through
                // indexToEnumMapping, so its handlers are keyed by CharacterProperty, as in the
                // enum indexer.
                var key = EnumsNET.Enums.ToObjectUnsafe<CharacterProperty>(indexToEnumMapping[index]);

                if (base[key] != null)
                {
                    base[key].PropertyChanged -= (last, prop) => OnValueChanged(key, prop);
                }

                base[key] = value;
                // From here on, the new Property reports its own changes through OnValueChanged
                // under this slot's key.
                base[key].PropertyChanged += (last, prop) => OnValueChanged(key, prop);
            }
        }

        public override Property this[CharacterProperty index]
        {
            get => base[index];
            set
            {
                if (base[index] != null)
                {
                    base[index].PropertyChanged -= (last, prop) => OnValueChanged(index, prop);
                }

                base[index] = value;
                base[index].PropertyChanged += (last, prop) => OnValueChanged(index, prop);
            }
        }

        public CharacterPropertyArray()
        {
            // Each slot gets a fresh Property through the indexer, so every slot is subscribed
            // from construction on.
            for (int i = 0; i < Count; i++)
            {
                this[i] = new Property();
            }
        }
    }

    [Newtonsoft.Json.JsonConverter(typeof(CharacterEquipArrayJsonConverter))]
    [MessagePackFormatter(typeof(EnumArrayFormatter<EquipType, InventoryEx, CharacterEquipArray>))]
    public class CharacterEquipArray : EventBasedEnumArray<EquipType, InventoryEx>
    {
        public CharacterEquipArray() : base() { }

        public int Weight
        {
            get {
                int weight = 0;
                // Only slots whose item is an EquipInventoryItem add to the total, so empty slots
                // and other item kinds count as zero.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i] != null && this[i].Item != null && this[i].Item is EquipInventoryItem)
                    {
                        weight += this[i].Weight;
                    }
                }
                return weight;
            }
        }
    }
}
