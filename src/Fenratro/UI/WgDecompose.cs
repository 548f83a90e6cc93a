/*
 * Holds the decompose button and the total-cost and owned-money labels. The controller pushes
 * values in through the public setters, and the button raises OnDecomposeClick, which UIDecompose
 * forwards to the controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Fenratro.Utility;

namespace Fenratro.UI
{
	public class WgDecompose : UIBlock
	{
		[SerializeField] private WgButton btnDecompose;
		[SerializeField] private Text totalMoneyTitle;
		[SerializeField] private Text totalMoneyText;
		[SerializeField] private Text totalMoneyUnit;
		[SerializeField] private Text haveMoneyTitle;
		[SerializeField] private Text haveMoneyText;
		[SerializeField] private Text haveMoneyUnit;
		public Action OnDecomposeClick;

		protected override void Start()
		{
			base.Start();

			// A press on the button's confirm runs DecomposeClick. Selecting the button turns its
			// label red, and deselecting turns it back to white.
			btnDecompose.Confrim.DownEvent.AddListener(()=>DecomposeClick());

			btnDecompose.SelectEvent.AddListener(() => btnDecompose.GetComponentInChildren<Text>().color = Color.red);
			btnDecompose.DeselectEvent.AddListener(() => btnDecompose.GetComponentInChildren<Text>().color = Color.white);
		}


        /// <summary>
        /// moneyUnit is written to both unit labels, and repairSelected becomes the button's own
        /// label text.
        /// </summary>
        public void SetUITText(string totalTitle,string haveTitle ,string moneyUnit,string repairSelected)
        {
            btnDecompose.GetComponentInChildren<Text>().text = repairSelected;
            totalMoneyTitle.text = totalTitle;
            haveMoneyTitle.text = haveTitle;
            totalMoneyUnit.text = moneyUnit;
            haveMoneyUnit.text = moneyUnit;
        }

		// update the cost of decompose
		public void UpdateTotalCost(int cost)
		{
			totalMoneyText.text = cost.ToString();
		}

		// update the color of total cost text
		public void SetTotalCostTextColor(Color color)
		{
			totalMoneyText.color = color;
		}

		// update player's money
		public void UpdateHaveMoney(int money)
		{
			haveMoneyText.text = money.ToString();
		}

		public void ShowDecomposeSelectedButton(bool active)
		{
			// Toggles the whole button object rather than its interactable state.
			btnDecompose.gameObject.SetActive(active);
		}

		private void DecomposeClick()
		{
			// With no subscriber, the click does nothing.
			OnDecomposeClick?.Invoke();
		}
	}
}
