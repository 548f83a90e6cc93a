/*
 * One ingredient row. SetData stores the ingredient id, the owned count and the count a dish
 * needs, and writes all three to labels. ItemCount can change afterwards, but its label only
 * follows after UpdateView. The owned-count colour is set separately to flag shortages.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
    /// <summary>
    /// 料理材料Cell
    /// </summary>
    public class WgCookMaterialCell : MonoBehaviour {

        [SerializeField]
        Image image = null;
        [SerializeField]
        Text nameText = null;
        [SerializeField]
        Text itemCountText = null;
        [SerializeField]
        Text needCountText = null;

        string itemId;
        int itemCount;
        int needCount;

        public string ItemId {
            get {
                return itemId;
            }
        }
        public int ItemCount {
            get {
                return itemCount;
            }
            set {
                // Does not refresh the label; call UpdateView after changing it.
                itemCount = value;
            }
        }
        public int NeedCount {
            get {
                return needCount;
            }
        }

        public void SetData(Sprite sprite, string id, string name, int itemCount, int needCount) {
            this.itemId = id;
            this.itemCount = itemCount;
            this.needCount = needCount;

            image.sprite = sprite;
            nameText.text = name;
            itemCountText.text = itemCount.ToString();
            needCountText.text = needCount.ToString();
        }

        public void UpdateView() {
            itemCountText.text = itemCount.ToString();
        }

        public void SetCellActive(bool enabled) {
            gameObject.SetActive(enabled);
        }

        public void SetCountTextColor(Color color) {
            itemCountText.color = color;
        }
    }
}
