/*
 * Puts an item name into a list cell's text and dims that text through its alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class WgAlechemyListCellNormal:MonoBehaviour
{
	[SerializeField]
	private Text nameText;

	public void SetData(string itemName)
	{
		nameText.text = itemName;
	}

	public void SetTextColor(bool isEnough)
	{
		// Only alpha changes here: 1 draws the name opaque, 0.2 leaves it mostly transparent.
		if (isEnough)
		{
			nameText.color = new Color(255,255,255,1);
		}
		else
		{
			nameText.color = new Color(255, 255, 255, 0.2f);
		}
	}
}
