/*
 * Shows one comparison row: an optional icon, a name and a colored description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgCompareCellBase : UIWidget
    {
        [SerializeField]
        private Image compareImage;
        [SerializeField]
        private Text compareName;
        [SerializeField]
        private Text compareDesc;

        public void SetCellView(Sprite sprite, string name,string desc, Color color)
        {
            // A null sprite hides the whole icon object rather than showing an empty image.
            if (sprite == null)
            {
                compareImage.gameObject.SetActive(false);
            }
            else
            {
                compareImage.gameObject.SetActive(true);
                compareImage.sprite = sprite;
            }
            compareName.text = name;
            compareDesc.color = color;
            compareDesc.text = desc;
        }
    }
}
