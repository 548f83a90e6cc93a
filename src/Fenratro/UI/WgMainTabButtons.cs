/*
 * Adds a hint label and a hint image to a tab button; SetHint sets the label text and toggles only
 * the image.
 */
namespace Fenratro.UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;


    public class WgMainTabButtons : WgButton
    {
        #region Field
        [SerializeField]
        private Text hintText;
        [SerializeField]
        private Image hintImage;
        #endregion
        #region Method
        public void SetHint(string text, bool enabled = true)
        {
            hintImage.gameObject.SetActive(enabled);
            hintText.text = text;
        }
        #endregion
    }
}
