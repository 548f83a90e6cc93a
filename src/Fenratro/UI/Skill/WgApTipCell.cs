/*
 * Tooltip row that shows an action-point cost as a row of pip images plus a text label, and it
 * hides itself when the value being set has nothing to show. The pip images are re-read from
 * parent on every ActionPoint assignment, which replaces whatever list imgAps held.
 */
using FenratroUI = Fenratro.UI;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace Fenratro.UI.Skill
{
    public class WgApTipCell : UIWidget
    {
        #region SerializaField

        [SerializeField] private Text cellText_1 = null;

        [SerializeField] private GameObject parent = null;

        [SerializeField] private List<Image> imgAps = null;

        #endregion

        #region Setter

        private string text_1;

        public string Text_1
        {
            get
            {
                return text_1;
            }
            // With cellText_1 unassigned the value is dropped and the getter keeps returning the
            // old one. Null or empty text hides the whole cell; any other text is written and
            // shown.
            set
            {
                if (cellText_1 == null)
                {
                    return;
                }
                text_1 = value;
                if (string.IsNullOrEmpty(text_1))
                {
                    Hide();
                }
                else
                {
                    cellText_1.text = text_1;
                    Show();
                }
            }
        }


        private int actionPoint;

        public int ActionPoint
        {
            get
            {
                return actionPoint;
            }
            // Every pip under parent, inactive ones included, is faded out instantly first. Zero
            // or a negative value hides the cell and leaves actionPoint unchanged. Otherwise the
            // last pips are lit: with 5 pips and 2 points, inactionCount is 3, so indices 3 and 4
            // fade in. More points than pips makes inactionCount negative and lights every pip.
            set
            {
                imgAps = parent.GetComponentsInChildren<Image>(true).ToList();
                imgAps.ForEach(img =>
                {
                    img.DOFade(0, 0f);
                });
                if (value > 0)
                {
                    Show();
                }
                else
                {
                    Hide();
                    return;
                }

                actionPoint = value;
                var inactionCount = imgAps.Count() - actionPoint;
                for (int i = 0; i < imgAps.Count; i++)
                {
                    var img = imgAps[i];

                    if (i >= inactionCount)
                    {
                        img.DOFade(1, 0f);
                    }
                    else
                    {

                        img.DOFade(0, 0f);
                    }
                }
            }
        }

        #endregion
    }
}   
