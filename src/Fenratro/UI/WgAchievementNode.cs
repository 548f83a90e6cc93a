/*
 * Shows an achievement slot as either its icon, when achieved, or a question mark.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgAchievementNode : UIWidget
    {
        #region UnityEngine

        [SerializeField]
        private Image achievedImage = null;

        [SerializeField]
        private Image iconImage = null;

        [SerializeField]
        private Image questionMark = null;

        #endregion UnityEngine

        /// <summary>
        /// When achieved, the icon is shown only if a sprite was given and the question mark is
        /// hidden. Otherwise the icon is hidden and the question mark shown. Any unassigned image
        /// reference is skipped.
        /// </summary>
        public void SetData(Sprite icon, bool isAchieved)
        {
            if (isAchieved)
            {
                if (iconImage != null)
                {
                    iconImage.sprite = icon;
                    iconImage.gameObject.SetActive(icon != null);
                }
                if (questionMark != null)
                {
                    questionMark.gameObject.SetActive(false);
                }
            }
            else
            {
                if (iconImage != null)
                {
                    iconImage.gameObject.SetActive(false);
                }
                if (questionMark != null)
                {
                    questionMark.gameObject.SetActive(true);
                }
            }
        }
    }
}
