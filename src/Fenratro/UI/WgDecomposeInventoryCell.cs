/*
 * Shows one decompose inventory entry from an object array of sprite, label text, new flag and
 * selected flag, or hides its icon when given anything that is not an array.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgDecomposeInventoryCell : UIScrollCellBase
	{
		[SerializeField] private Image itemImage;
		[SerializeField] private Image SelectedImage;		
		[SerializeField] private GameObject newIcon;


		public override void SetCellView(object param)
		{
			// Non-array input, including null, hides only the icon. A non-null array must hold at
			// least four entries, and an entry of the wrong type leaves its part unchanged.
			var _param = param as object[];
			if (_param == null)
			{
				itemImage.gameObject.SetActive(false);
				return;
			}

			if (_param[0] is Sprite itemSprite)
			{
				itemImage.overrideSprite = itemSprite;
				itemImage.gameObject.SetActive(true);
			}

			if (_param[1] is string itemText)
			{
				this.text.text = itemText;
			}

			if (_param[2] is bool isNew)
			{
				newIcon.SetActive(isNew);
			}

			if (_param[3] is bool selected)
			{
				SelectedImage.gameObject.SetActive(selected);
			}
			
		}

		public override void ScrollCellReturn()
		{
			// The icon is hidden before the cell is handed back to the base class.
			if (itemImage != null)
			{
				itemImage.gameObject.SetActive(false);
			}
			base.ScrollCellReturn();
		}
	}
}
