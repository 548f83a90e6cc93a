/*
 * Defines one tab-delimited row of nickname data, parsed with FileHelpers into four visible
 * columns: name, description, per-property effect values and an optional list of owners. The
 * hidden members are filled or changed only at runtime. Each property setter raises a change
 * notification only when the value actually changes. After FileHelpers fills a row,
 * OnAfterItemParse reads the row's script id and loads that script's text into LuaCode.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NicknameItem : Item, IAfterItemParse, ILuaScript
    {
        [DisplayName("稱號名稱")]
        [FieldOrder(5)]
        public string Name
        {
            get { return name; }
            set
            {
                // Ordinal comparison means a value differing only in case or culture counts as a
                // change, while an identical string sets nothing and raises no notification.
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                OnPropertyChanged("Name");
            }
        }
        private string name;

        [DisplayName("稱號描述")]
        [FieldOrder(10)]
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                OnPropertyChanged("Description");
            }
        }
        private string description;

        [DisplayName("稱號效果")]
        [FieldOrder(15)]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Effect
        {
            get { return effect; }
            set
            {
                // For class-typed values this == is a reference check, so editing the existing
                // array in place raises no notification; only assigning a different instance does.
                if (effect == value) return;
                effect = value;
                OnPropertyChanged("Effect");
            }
        }
        private EnumArray<CharacterProperty, int> effect;

        /// <summary>
        /// FieldOrder sets the column position, so this list is read after Effect (15) and before
        /// the script id (40), regardless of declaration order.
        /// </summary>
        [FieldOrder(20)]
        [FieldConverter(typeof(StringListConverter))]
        [DisplayName("稱號專屬 (不填表示共用稱號)")]
        public List<string> OnlyAvailableFor
        {
            get { return onlyAvailableFor; }
            set
            {
                if (onlyAvailableFor == value) return;
                onlyAvailableFor = value;
                OnPropertyChanged("OnlyAvailableFor");
            }
        }
        private List<string> onlyAvailableFor;


        /// <summary>
        /// A plain public field, so assigning it raises no change notification and does not reload
        /// LuaCode by itself.
        /// </summary>
        [DisplayName("事件檔案")]
        [FieldOrder(40)]
        public string luaFileId;

        [FieldHidden]
        public string LuaCode
        {
            get { return luaCode; }
            set
            {
                if (string.Equals(luaCode, value, StringComparison.Ordinal)) return;
                luaCode = value;
                OnPropertyChanged("LuaCode");
            }
        }
        private string luaCode;

        [FieldHidden]
        public List<string> LuaArgs
        {
            get { return luaArgs; }
            set
            {
                if (luaArgs == value) return;
                luaArgs = value;
                OnPropertyChanged("LuaArgs");
            }
        }
        private List<string> luaArgs;

        [FieldHidden]
        public BufferOrder Order
        {
            get { return order; }
            set
            {
                if (order == value) return;
                order = value;
                OnPropertyChanged("Order");
            }
        }
        private BufferOrder order;

        [FieldHidden]
        public bool isNew
        {
            get { return isNewValue; }
            set
            {
                if (isNewValue == value) return;
                isNewValue = value;
                OnPropertyChanged("isNew");
            }
        }
        /// <summary>
        /// A freshly created or parsed nickname starts marked as new and unavailable until runtime
        /// code flips these flags.
        /// </summary>
        private bool isNewValue = true;

        [FieldHidden]
        public bool isAvailable
        {
            get { return isAvailableValue; }
            set
            {
                if (isAvailableValue == value) return;
                isAvailableValue = value;
                OnPropertyChanged("isAvailable");
            }
        }
        private bool isAvailableValue = false;


        /// <summary>
        /// Runs after the row is parsed. Both an empty id and the literal "0" mean the row has no
        /// script, and LuaCode is left untouched. Otherwise, an id of "12" loads the text at
        /// NickNameScriptPath + "12.txt" through the resource provider, and assigning LuaCode
        /// raises its notification.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if (luaFileId.IsNullOrEmpty() || luaFileId == "0")
                return;
            LuaCode = res.LoadString(GameConfig.NickNameScriptPath + luaFileId + ".txt");
        }
    }
}
