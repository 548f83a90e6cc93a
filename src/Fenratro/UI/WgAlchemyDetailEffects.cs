/*
 * Writes one effect row: a name and a signed value, or a free-text buff description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 屬性效果
    /// </summary>
    public class WgAlchemyDetailEffects : MonoBehaviour
    {
        [SerializeField]
        private Text effectNameText = null;

        [SerializeField]
        private Text valueText = null;

        /// <summary>
        /// Zero always shows "-" and returns early. Positive values gain a leading plus, so 5 with
        /// usePercent becomes "+5%", while -3 shows "-3" from the integer's own sign.
        /// </summary>
        public void SetValue(string text, int value, bool usePercent)
        {
            if (effectNameText != null)
            {
                effectNameText.text = text;
            }
            if (valueText != null)
            {
                valueText.text = string.Empty;
                if (value == 0)
                {
                    valueText.text = "-";
                    return;
                }
                if (value > 0)
                {
                    valueText.text += "+";
                }
                valueText.text += value;
                if (usePercent)
                {
                    valueText.text += "%";
                }
            }
        }

        /// <summary>
        /// Only the value text changes; the name text keeps what was set before.
        /// </summary>
        public void SetBuffValue(string desc)
        {
            if (valueText != null)
            {
                valueText.text = desc;
            }
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
