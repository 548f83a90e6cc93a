/*
 * Tip list with one cell per character property, covering a consecutive range of enum values that
 * starts at startIndex. Awake creates the cells and labels them from the string table. Assigning
 * Model subscribes to its value changes and fills every cell once. Each change writes the property
 * value into its cell and colours it by whether the character's current normal buffer alters that
 * property. CharacterID must be set before values arrive, because the buff lookup reads it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI.Skill
{
    public class WgCharacterProperty : WgTip
    {
        /// <summary>
        /// The number of cells created, which is also the number of consecutive properties shown.
        /// </summary>
        [SerializeField]
        private int objectCount = 10;
        /// <summary>
        /// The enum value of the property shown in the first cell; cell i shows property startIndex
        /// + i.
        /// </summary>
        private int startIndex = 301;

        [SerializeField]
        private WgTipCell prefab;

        [SerializeField]
        private List<string> textNames;
        [SerializeField]
        private List<string> textValue;

        private string characterID;
        public string CharacterID
        {
            get { return characterID; }
            set { characterID = value; }
        }
        private CharacterPropertyArray model;
        public CharacterPropertyArray Model
        {
            get
            { return model; }
            set
            {
                // The old model is unsubscribed first. The view is only filled when the new model
                // is not null.
                RemoveEvent ();
                model = value;
                if (model != null)
                {
                    model.ValueChanged += Model_ValueChanged;
                    UpdateView ();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake ();
            // Both lists are rebuilt here, replacing anything serialized in them.
            textNames = new List<string> ();
            textValue = new List<string> ();
            for (int i = 0; i < objectCount; i++)
            {
                WgTipCell cell = Instantiate (prefab.gameObject, transform)
                    .GetComponent <WgTipCell>();
                cell.gameObject.SetActive (true);
                cell.name = i.ToString();
                // For example, i = 2 gives the key CharacterProperty303.
                string name = StringTable($"CharacterProperty{startIndex + i}");
                cell.Text_1 = name;
                textNames.Add (name);
                cell.Text_2 = string.Empty;
                textValue.Add(string.Empty);
                cells.Add(cell);
            }
        }

        private void RemoveEvent()
        {
            if (model != null)
            {
                model.ValueChanged -= Model_ValueChanged;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy ();
            RemoveEvent ();
            
        }

        private void Model_ValueChanged(CharacterProperty type, Property value)
        {
            List<CharacterProperty> propertiesWithBuffs = GetPropertiesWithBuffs ();

            int lastIndex = objectCount + startIndex;
            // The lower bound is written as 301, which matches startIndex. For example, property
            // 305 maps to cell 4; 311 and above are ignored.
            if (((int)type) >= 301 && ((int)type) < lastIndex)
            {
                int index = ((int)type) - startIndex;
                cells[index].Text_2 = model[type].Value.ToString();
                // Properties the buffer changes get the buff colour; all others get the default
                // colour.
                if (propertiesWithBuffs.HasData () &&
                    propertiesWithBuffs.Exists(prop => prop == type))
                {
                    cells[index].Color_2 = new Color(1, 0, 0.965f);
                }
                else
                {
                    cells[index].Color_2 = new Color(1, 0.8f, 0.4f);
                }
            }
        }

        private void UpdateView()
        {
            // Replays every entry of the model through the change handler to fill all cells.
            model.ForEach(item => Model_ValueChanged(item.Key, item.Value));
        }


        /// <summary>
        /// Returns null when the character has no buffer entry, the buffer Id is empty, or the item
        /// or its properties are missing. Otherwise it lists the properties with non-zero values,
        /// so {A: 5, B: 0} gives [A].
        /// </summary>
        private List<CharacterProperty> GetPropertiesWithBuffs()
        {
            var normalBuffers = Game.PlayData.NormalBuffers;
            if (!normalBuffers.ContainsKey(characterID))
            {
                return null;
            }

            string normalBufferID = normalBuffers[characterID].Item1;
            if (normalBufferID.IsNullOrEmpty())
            {
                return null;
            }

            var item = Game.Data.Get<NormalBufferItem>(normalBufferID);
            if (item == null || item.Property == null)
            {
                return null;
            }

            var propertiesWithBuffs = new List<CharacterProperty>();
            foreach (var prop in item.Property)
            {
                if(prop.Value != 0)
                {
                    propertiesWithBuffs.Add(prop.Key);
                }
            }
            return propertiesWithBuffs;
        }

    }
}
