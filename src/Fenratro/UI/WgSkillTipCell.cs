/*
 * Adds an optional bracketed boost label to a tip cell, hidden when there is nothing to show and
 * skipped entirely when no label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSkillTipCell : WgTipCell
    {
        [SerializeField]
        private Text BoostText;

        public void SetBoost(int value)
        {
            if (BoostText == null) return;

            if (value == 0)
            {
                BoostText.gameObject.SetActive(false);
                return;
            }

            // Zero has already returned, so the sign reflects the value: 3 gives "(+3)" and -2
            // gives "(-2)".
            string symbol = value >= 0 ? "+" : "-";
            BoostText.text = $"({symbol}{Mathf.Abs(value)})";
            BoostText.gameObject.SetActive(true);
        }

        public void SetBoost(string text)
        {
            if (BoostText == null) return;

            // Only an exactly empty string hides the label; any other text is wrapped in brackets.
            if (text == string.Empty)
            {
                BoostText.gameObject.SetActive(false);
                return;
            }

            BoostText.text = $"({text})";
            BoostText.gameObject.SetActive(true);
        }
    }
}
