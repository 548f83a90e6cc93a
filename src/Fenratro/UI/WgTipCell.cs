/*
 * A tip row with an optional image and two texts, whose setters update both the cached value and
 * the visible state. An empty first text hides the whole row, an empty second text hides just that
 * text, and a null sprite hides just the image. A setter does nothing, not even caching, when its
 * target component isn't assigned.
 */
namespace Fenratro.UI
{
    using Fenratro.Data;
    using Fenratro.Utility;
    using UnityEngine;
    using UnityEngine.Serialization;
    using UnityEngine.UI;

    public class WgTipCell : UIWidget
    {
        #region Field
        [SerializeField]
        private Image cellImage;
        [SerializeField]
        private Text cellText_1;
        [SerializeField]
        private Text cellText_2;
        /// <summary>
        /// Cached values returned by the getters; each keeps its old value when a setter returns
        /// early on a missing component.
        /// </summary>
        private Sprite image;
        private string text_1;
        private string text_2;
        #endregion

        #region Property
        public Sprite Image
        {
            set
            {
                if (cellImage == null)
                {
                    return;
                }
                image = value;
                if (image == null)
                {
                    cellImage.gameObject.SetActive(false);
                    return;
                }
                cellImage.sprite = image;
                cellImage.gameObject.SetActive(true);
            }
            get
            {
                return image;
            }
        }

        /// <summary>
        /// Unlike Image, this touches only the colour, so it works whether or not the image is
        /// shown.
        /// </summary>
        public Color ImageColor
        {
            set
            {
                if (cellImage == null)
                {
                    return;
                }
                cellImage.color = value;
            }
            get
            {
                return cellImage.color;
            }
        }
        public string Text_1
        {
            set
            {
                if (cellText_1 == null)
                {
                    return;
                }
                text_1 = value;
                // WgInventoryTip relies on this by passing a single space to keep a row visible
                // with no visible title.
                if (string.IsNullOrEmpty(text_1))
                {
                    this.Hide();
                    return;
                }

                cellText_1.text = text_1;
                this.Show();
            }
            get => text_1;
        }

        public Color Color_1
        {
            set
            {
                if (cellText_1 == null)
                {
                    return;
                }
                cellText_1.color = value;
            }
        }
        public string Text_2
        {
            set
            {
                if (cellText_2 == null)
                {
                    return;
                }

                text_2 = value;
                // Hides only the second text, leaving the row and its first text in place.
                if (string.IsNullOrEmpty(text_2))
                {
                    cellText_2.gameObject.SetActive(false);
                    return;
                }

                cellText_2.text = text_2;
                cellText_2.gameObject.SetActive(true);
            }
            get => text_2;
        }
        public Color Color_2
        {
            set
            {
                if (cellText_2 == null)
                {
                    return;
                }
                cellText_2.color = value;
            }
        }

        #endregion
    }
}
