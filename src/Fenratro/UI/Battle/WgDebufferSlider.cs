/*
 * Displays one debuff gauge with a label, a fill image, an icon and an optional value text, all
 * set through properties. Fill amount and icon alpha animate over 0.2 seconds with DOTween instead
 * of jumping. Every setter does nothing while its serialized reference is unassigned.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgDebufferSlider : UIWidget
    {
        [SerializeField]
        private Text text;

        [SerializeField]
        private Image slider;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text valueText;

        public string TextString
        {
            get => text ? text.text : string.Empty;
            set
            {
                if (text)
                {
                    text.text = value;
                }
            }
        }
        
        public string ValueString
        {
            get => valueText ? valueText.text : string.Empty;
            set
            {
                if (valueText)
                {
                    // A null or empty value hides the value text object as well as clearing it.
                    valueText.gameObject.SetActive(!string.IsNullOrEmpty(value));
                    valueText.text = value;
                }
            }
        }

        public float ImageValue
        {
            // Returns the current fillAmount, which lags behind the last value set while the 0.2
            // second tween is still running.
            get => slider ? slider.fillAmount : 0f;
            set
            {
                if (slider)
                {
                   slider.DOFillAmount(value, 0.2f);
                }
            }
        }

        public float IconAlpha
        {
            set
            {
                if (icon)
                {
                    icon.DOFade(value, 0.2f);
                }
            }
        }

        public Sprite Icon
        {
            set
            {
                if (icon)
                {
                    icon.overrideSprite = value;
                }
            }
        }
    }
}
