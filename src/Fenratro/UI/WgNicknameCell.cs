/*
 * Displays one nickname row in a recycled scroll list; it is filled from an object array and can
 * be updated afterwards with equip text and an equipped image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgNicknameCell : UIScrollCellBase
    {
        [SerializeField]
        private Image newIcon = null;
        [SerializeField]
        private Text equipText = null;
        [SerializeField]
        private Image equippedImage = null;

        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Expects an array of at least four entries: an id string, the display text, a new flag
        /// and the equip text. A non-array hides the cell, and an entry of the wrong type leaves
        /// that field's previous value in place.
        /// </summary>
        public override void SetCellView(object param)
        {
            var args = param as object[];
            if (args == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            if (args[0] is string value0)
            {
                id = value0;
            }

            if (args[1] is string value1)
            {
                text.text = value1;
            }

            if (args[2] is bool isNew)
            {
                // The icon is made transparent rather than deactivated.
                newIcon.color = isNew ? Color.white : Color.clear;
            }

            if(args[3] is string value3)
            {
                equipText.text = value3;
            }
        }

        public void SetEquipState(string t)
        {
            equipText.text = t;
        }

        public void ShowEquippedImage(bool isShow)
        {
            equippedImage.gameObject.SetActive(isShow);
        }
    }
}
