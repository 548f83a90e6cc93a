/*
 * Adds an optional text label to an image button. TextValue shows a count only when it is
 * positive, and Textstring sets any text without changing visibility.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Fenratro.UI.Battle
{
    public class WgBufferCell : WgImageButton
    {
        [SerializeField]
        private Text text;

        public int TextValue
        {
            set
            {
                if (text)
                {
                    // A value of 0 or less hides the label, and 3 shows "3". The text is written
                    // either way.
                    text.gameObject.SetActive(value > 0);
                    text.text = value.ToString();
                }
            }
        }

        public string Textstring
        {
            set
            {
                if (text)
                {
                    // Leaves the label's active state as it is.
                    text.text = $"{value}";
                }
            }
        }
    }
}
