/*
 * Scroll-list cell for the repair inventory that draws one item from a six-slot object array:
 * sprite, label, new flag, selected flag, worn flag and enabled flag. Each slot is applied only
 * when it holds the expected type, so a null or mismatched entry leaves that part as the cell's
 * previous use set it. The array must still have six entries, or the indexing throws.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgRepairInventoryCell : UIScrollCellBase
    {
        /// <summary>
        /// 物品圖片
        /// </summary>
        [SerializeField]
        private Image itemImage;

        [SerializeField]
        private Image SelectedImage;

        [SerializeField]
        private GameObject newIcon;

        /// <summary>
        /// 物品是否穿戴上
        /// </summary>
        [SerializeField]
        private Text isWearingText;

        public override void SetCellView(object param)
        {
            object[] datas = param as object[];
            // A null or non-array parameter hides the icon and leaves every other part as it was.
            if (datas == null)
            {
                itemImage.gameObject.SetActive(false);
                return;
            }
            //物品圖片
            if (datas[0] is Sprite sprite)
            {
                itemImage.overrideSprite = sprite;
                itemImage.gameObject.SetActive(sprite != null);
            }
            //物品標籤
            if (datas[1] is string text)
            {
                base.text.text = text;
            }

            //是否為新物品
            if (datas[2] is bool newIcon1)
            {
                newIcon.SetActive(newIcon1);
            }
            //物品是否被選擇
            if (datas[3] is bool isSelected)
            {
                SelectedImage.gameObject.SetActive(isSelected);
            }
            //物品是否被穿戴上
            if (datas[4] is bool isWearing)
            {
                if (isWearing)
                {
                    // A missing string-table entry gives null text, since the lookup uses ?.
                    isWearingText.text = Game.Data.Get<StringTableItem>("UIRepairWearing")?.StringValue;
                }
                else
                {
                    isWearingText.text = string.Empty;
                }
            }

            //金額是否為0
            if (datas[5] is bool isEnable)
            {
                // false tints the icon gray and true restores white.
                itemImage.color = !isEnable ? Color.gray : Color.white;
            }
        }

        public override void ScrollCellReturn()
        {
            // The icon is hidden before the cell goes back to the pool, so a reused cell doesn't
            // show the old item.
            if (itemImage != null)
            {
                itemImage.gameObject.SetActive(false);
            }
            base.ScrollCellReturn();
        }
    }
}
