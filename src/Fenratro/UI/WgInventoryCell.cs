/*
 * Defines the per-cell display data for the inventory list and the cell widget that draws it. The
 * list passes an InventoryCell into SetCellView, which shows its sprite, count, new mark and
 * colour tint.
 */
namespace Fenratro.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Data for one cell, filled before drawing; Count is already text.
    /// </summary>
    public class InventoryCell
    {
        public Sprite Sprite { get; set; }
        public string Count { get; set; }
        public string Name { get; set; }
        public bool IsNew { get; set; }
        public bool IsFavorite { get; set; }
        public Color YinAndYangColor { get; set; }
    }

    public class WgInventoryCell : UIScrollCellBase
    {
        [SerializeField]
        protected Image itemImage;
        [SerializeField]
        protected Text itemCount;
        [SerializeField]
        protected GameObject newIcon;
        [SerializeField]
        protected Image yinAndYangImage;

        public override void SetCellView(object param)
        {
            // A null or non-InventoryCell param hides only the image and the count; the new icon
            // and the tint keep their previous state.
            var cell = param as InventoryCell;

            if (cell == null)
            {
                itemImage.gameObject.SetActive(false);
                itemCount.gameObject.SetActive(false);
                return;
            }

            if (cell.Sprite == null)
            {
                itemImage.gameObject.SetActive(false);
            }
            else
            {
                itemImage.gameObject.SetActive(true);
            }

            itemImage.sprite = cell.Sprite;
            itemCount.gameObject.SetActive(true);
            itemCount.text = cell.Count;
            text.text = string.Empty;

            // newIcon and yinAndYangImage are optional in the prefab and are skipped when
            // unassigned.
            if (newIcon != null)
            {
                newIcon.SetActive(cell.IsNew);
            }

            if (yinAndYangImage != null)
            {
                yinAndYangImage.color = cell.YinAndYangColor;
            }

            // Favourite items draw with an untinted image, and every other item is tinted red.
            itemImage.color = cell.IsFavorite ? Color.white : Color.red;
        }
    }
}
