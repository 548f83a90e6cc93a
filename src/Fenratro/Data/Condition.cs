/*
 * Holds a condition as a type, two text values and an operator, filled either through property
 * setters or from a delimited string array. CheckCondition evaluates it against a character or the
 * player's inventory and caches the outcome in IsOK. Value1 and Value2 are read differently per
 * type: a property name and threshold, a talent node id, an item id and count, or a talent type
 * and count. Property and TypeTalent give typed views of Value1 that apply only when Type matches.
 * ToString writes the type number, Value1 and Value2, without the operator.
 */
using System;
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;
using System.Linq;

namespace Fenratro.Data
{
    public class Condition
    {
        [DisplayName("條件類型")]
        public ConditionType Type { get; set; }
        [DisplayName("數值一")]
        public string Value1 { get; set; }
        [DisplayName("數值二")]
        public string Value2 { get; set; }
        [DisplayName("比較值")]
        public Operator Operator { get; set; }

        /// <summary>
        /// Positions of each field in the string array read by the array constructor; op at index 3
        /// is optional.
        /// </summary>
        private enum Member
        {
            type = 0,
            value1 = 1,
            value2 = 2,
            op = 3
        }

        /// <summary>
        /// Set only through SetItem; the TalentItem and InventoryItem views below cast it and give
        /// null when it is another type.
        /// </summary>
        [JsonIgnore]
        [Filter]
        private Item item;

        [JsonIgnore]
        [Filter]
        public TalentItem TalentItem => item as TalentItem;

        [JsonIgnore]
        [Filter]
        public InventoryItem InventoryItem => item as InventoryItem;

        /// <summary>
        /// Display symbol for the operator; GreaterThen shows ≧ and LessThen ≦ because GetCheck
        /// treats both as inclusive. Any other operator value gives an empty string.
        /// </summary>
        [JsonIgnore]
        [Filter]
        public string OperatorString
        {
            get
            {
                string result = string.Empty;
                switch (Operator)
                {
                    case Operator.GreaterThen:
                        result = "≧";
                        break;

                    case Operator.Equal:
                        result = "=";
                        break;

                    case Operator.LessThen:
                        result = "≦";
                        break;

                    case Operator.NotEqual:
                        result = "!=";
                        break;
                }
                return result;
            }
        }

        [JsonIgnore]
        [Filter]
        public bool IsOK { get; private set; }

        public Condition()
        {
            Type = ConditionType.None;
        }

        /// <summary>
        /// Needs at least three entries. Type and Operator go through Enum.Parse, which accepts a
        /// member name or its numeric text and throws on anything else. With only three entries,
        /// Operator keeps its default value.
        /// </summary>
        public Condition(string[] array)
        {
            Type = (ConditionType)Enum.Parse(typeof(ConditionType), array[(int)Member.type]);
            Value1 = array[(int)Member.value1].Trim();
            Value2 = array[(int)Member.value2].Trim();
            if (array.Length > (int)Member.op)
                Operator = (Operator)Enum.Parse(typeof(Operator), array[(int)Member.op]);
        }

        /// <summary>
        /// Compares value1 against value2 using Operator. Both bounds are inclusive, so 5
        /// GreaterThen 5 passes. An operator value that matches no case always passes.
        /// </summary>
        private bool GetCheck(int value1, int value2)
        {
            switch (Operator)
            {
                case Operator.GreaterThen:
                    return value1 >= value2;

                case Operator.Equal:
                    return value1 == value2;

                case Operator.LessThen:
                    return value1 <= value2;

                case Operator.NotEqual:
                    return value1 != value2;
            }
            return true;
        }

        /// <summary>
        /// Resets IsOK first, so a type with no branch returns false. None sets true before the
        /// chain; it matches no branch there and stays true.
        /// </summary>
        public bool CheckCondition(Character character)
        {
            IsOK = false;
            if (Type == ConditionType.None)
            {
                IsOK = true;
            }
            if (Type == ConditionType.Property)
            {
                CharacterProperty property = (CharacterProperty)Enum.Parse(typeof(CharacterProperty), Value1);
                // If Value2 does not parse, TryParse leaves option at 0, so a blank threshold
                // compares against zero.
                int.TryParse(Value2, out int option);
                IsOK = GetCheck(character.Data[property].Value, option);
            }
            else if (Type == ConditionType.Talent)
            {
                var talent = character.TalentData;
                // This branch reads the node id from Value2. IndexOf gives -1 when the node is not
                // clicked and its position otherwise. With GreaterThen, any clicked node gives at
                // least 0 and passes, while -1 fails.
                int count = talent.ClickedNodes.IndexOf(Value2);
                IsOK = GetCheck(count, 0);
            }
            else if (Type == ConditionType.InventoryItem)
            {
                Inventory inventory = Game.PlayData.PlayerInventory;
                // Collects every inventory entry with this item id; CheckCount then turns them
                // into one count that is compared with Value2.
                var items = inventory.FindAll(x => x.ItemId == Value1);
                int count = inventory.CheckCount(items);
                int.TryParse(Value2, out int option);
                IsOK = GetCheck(count, option);
            }
            else if (Type == ConditionType.TalentType)
            {
                TalentType type = (TalentType)Enum.Parse(typeof(TalentType), Value1);
                int.TryParse(Value2, out int option);
                // Counts clicked node ids whose text begins with the type's numeric value. For
                // example, type value 2 counts "201" and "2a".
                int count = character.TalentData.ClickedNodes.Where(id => id.StartsWith(((int)type).ToString())).Count();
                IsOK = GetCheck(count, option);
            }
            else if (Type == ConditionType.Ask)
            {
                // Ask always passes here.
                IsOK = true;
            }
            return IsOK;
        }

        /// <summary>
        /// Typed view of Value1 for Property conditions. For other types the getter returns HP and
        /// the setter does nothing. The setter stores the numeric value as text, which Enum.Parse
        /// in the getter reads back.
        /// </summary>
        [JsonIgnore]
        [DisplayName("當類型是武功的時候才有用")]
        public CharacterProperty Property
        {
            get
            {
                if (Type == ConditionType.Property)
                    if (!Value1.IsNullOrEmpty())
                        return (CharacterProperty)Enum.Parse(typeof(CharacterProperty), Value1);
                return CharacterProperty.HP;
            }
            set
            {
                if (Type == ConditionType.Property)
                    Value1 = ((int)value).ToString();
            }
        }

        /// <summary>
        /// The same pattern for TalentType conditions. Fast is returned when the type differs,
        /// Value1 is empty, or parsing throws.
        /// </summary>
        [DisplayName("當類型是擁有天賦類別總個數的時候才有用")]
        [JsonIgnore]
        public TalentType TypeTalent
        {
            get
            {
                TalentType result;
                if (Type == ConditionType.TalentType)
                {
                    if (!Value1.IsNullOrEmpty())
                    {
                        try
                        {
                            result = (TalentType)Enum.Parse(typeof(TalentType), Value1);
                        }
                        catch
                        {
                            result = TalentType.Fast;
                        }
                    }
                    else
                        return TalentType.Fast;
                }
                else
                {
                    return TalentType.Fast;
                }
                return result;
            }
            set
            {
                if (Type == ConditionType.TalentType)
                    Value1 = ((int)value).ToString();
            }
        }

        /// <summary>
        /// Replaces the item behind the TalentItem and InventoryItem views.
        /// </summary>
        public void SetItem(Item item)
        {
            this.item = item;
        }

        public override string ToString()
        {
            return $"{(int)Type},{Value1},{Value2}";
        }
    }
}
