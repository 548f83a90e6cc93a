/*
 * Header of the tracked-quest panel. It shows the main quest title with an importance mark and
 * toggles the panel between open and closed. Each toggle rotates the arrow image by 180 degrees
 * with DOTween and reports the new state through showPanel.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgTrackedQuestTab : MonoBehaviour
	{
		[SerializeField]
		private Image TrackedMark;

		[SerializeField]
		private Text titleText;

		[SerializeField]
		private Button button;

		[SerializeField]
		private Image ButtonImage;

		[SerializeField]
		private Sprite defaultTrackSprite;

		[SerializeField]
		private List<Sprite> importanceSprites;

		[SerializeField]
		private float rotateSpeed = 0.5f;

		public Action<bool> showPanel;
		/// <summary>
		/// Starts true, so the first plain toggle closes the panel.
		/// </summary>
		private bool OpenState = true;

		private void Start()
		{
			button.onClick.AddListener(TabButtonClick);
		}

		public void SetTitleText(string text, int importance)
		{
			titleText.text = text;
			// -1 selects the default mark, and an importance index past the end of the sprite list
			// leaves the current mark unchanged.
			if (importance == -1)
			{
				TrackedMark.sprite = defaultTrackSprite;
			}
			else if (importanceSprites.Count > importance)
			{
				TrackedMark.sprite = importanceSprites[importance];
			}
		}

		private void TabButtonClick()
		{
			ShowPanel();
		}

		public void ShowPanel()
		{
			OpenState = !OpenState;
			Vector3 rotate = OpenState ? new Vector3(0, 0, 0) : new Vector3(0, 0, 180);
			ButtonImage.transform.DORotate(rotate, rotateSpeed);
			showPanel?.Invoke(OpenState);
		}

		public void ShowPanel(bool isShow)
		{
			// Toggles only when the requested state differs, so repeated calls with the same value
			// do nothing.
			if (isShow == OpenState)
			{
				return;
			}
			ShowPanel();
		}
	}
}
