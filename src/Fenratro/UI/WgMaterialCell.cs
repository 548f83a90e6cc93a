/*
 * One ingredient row showing an icon, a name, the owned count and the required count. SetData
 * stores the id and both counts and writes all the texts. The ItemCount setter changes only the
 * stored number, so UpdateView must follow to refresh the owned-count text. SetEffect tints every
 * text red when the amount is short and white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgMaterialCell : MonoBehaviour
    {
        [SerializeField]
        private Image image;

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Text itemCountText;

        [SerializeField]
        private Text needCountText;

        [SerializeField]
        private Text seperatorText;

        private string itemId;
        private int itemCount;
        private int needCount;

        public string ItemId { get => itemId; }

        public int ItemCount { get => itemCount; set => itemCount = value; }

        public int NeedCount { get => needCount; }

        public void SetData(Sprite sprite, string id, string name, int itemCount, int needCount)
        {
            itemId = id;
            this.itemCount = itemCount;
            this.needCount = needCount;
            image.sprite = sprite;
            nameText.text = name;
            itemCountText.text = itemCount.ToString();
            needCountText.text = needCount.ToString();
        }

        public void UpdateView()
        {
            itemCountText.text = itemCount.ToString();
        }

        public void SetVisible(bool enabled)
        {
            this.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// The counts are not compared here; the caller decides. For example, 2 owned of 5 needed
        /// turns red only if SetEffect(false) is called.
        /// </summary>
        public void SetEffect(bool enough)
        {
            if (!enough)
            {
                nameText.color = Color.red;
                itemCountText.color = Color.red;
                seperatorText.color = Color.red;
                needCountText.color = Color.red;
            }
            else
            {
                nameText.color = Color.white;
                itemCountText.color = Color.white;
                seperatorText.color = Color.white;
                needCountText.color = Color.white;
            }
        }
    }
}
