/*
 * A titled dropdown widget: its owner fills the options, registers a value callback and sets the
 * selection. Each change forwards the chosen index and copies that option's text into a separate
 * label. Individual options can carry a marker sprite or have it cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace Fenratro.UI
{
    public class WgOptions : WgBase
    {
        [SerializeField]
        private Dropdown dropdown;
        [SerializeField]
        private Text textLabel;
        [SerializeField]
        private Sprite imageHavemark;

        private UnityAction<int> OnValueChange;

        /// <summary>
        /// The callback is stored in a field and the handler is added as a listener; the handler
        /// calls whichever callback was stored most recently.
        /// </summary>
        public void SetAction(UnityAction<int> onValueChange)
        {
            OnValueChange = onValueChange;
            dropdown.onValueChanged.AddListener(DropdownOnValueChange);
        }

        private void DropdownOnValueChange(int value)
        {
            OnValueChange(value);
            textLabel.text = dropdown.options[value].text;
        }

        public void SetOptions(List<string> options)
        {
            dropdown.options.Clear();
            foreach (string name in options)
            {
                dropdown.options.Add(new Dropdown.OptionData { text = name });
            }
          
        }

        /// <summary>
        /// Assigning the value the dropdown already holds raises no change event, so the handler is
        /// called directly to still notify the callback and refresh the label.
        /// </summary>
        public void SetDropdownValue(int value)
        {
            if (value == dropdown.value)
            {
                DropdownOnValueChange(dropdown.value);
            }
            dropdown.value = value;
        }
        public void SetDropDownHave(int index)
        {
            dropdown.options[index].image = imageHavemark;
        }

        public void SetDropDownNull(int index)
        {
            dropdown.options[index].image = null;
        }
    }

}
