/*
 * A cook detail panel that sets or clears its description text and shows or hides its whole
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class WgCookDetails : MonoBehaviour
{
	[SerializeField]
	private Text DescriptionText;

	public void ResetData()
	{
		DescriptionText.text = string.Empty;
	}

	public void SetText(string description)
	{
		DescriptionText.text = description;
	}


	public void SetActive(bool enabled)
	{
		this.gameObject.SetActive(enabled);
	}
}
