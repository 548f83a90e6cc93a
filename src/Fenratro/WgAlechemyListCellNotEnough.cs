/*
 * Fills a list cell's two text fields, one with an item name and one with a warning message.
 */
using UnityEngine;
using UnityEngine.UI;

public class WgAlechemyListCellNotEnough : MonoBehaviour
{
	[SerializeField]
	private Text nameText;
	[SerializeField]
	private Text notEnoughText;
	
	public void SetData(string itemName, string warnText)
	{
		nameText.text = itemName;
		notEnoughText.text = warnText;
	}
}
