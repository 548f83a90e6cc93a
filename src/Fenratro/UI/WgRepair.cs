/*
 * Repair panel buttons and money readouts. Each button's label turns red while selected and white
 * otherwise, and clicks are forwarded through OnRepairSelectedClick and OnRepairAllClick, which do
 * nothing while unset. The Update and Set methods only write the values they are given into the
 * texts; the caller decides totals and colours.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgRepair : UIBlock
    {
        /// <summary>
        /// 修復選取項目按鈕
        /// </summary>
        [SerializeField]
        WgButton btnRepairSelected;

        /// <summary>
        /// 修復全部項目按鈕
        /// </summary>
        [SerializeField]
        WgButton btnRepairAll;

        /// <summary>
        /// 修復消費金額
        /// </summary>
        [SerializeField]
        Text totalMoneyTitle;
        [SerializeField]
        Text totalMoneyText;
        [SerializeField]
        Text totalMoneyUnit;

        /// <summary>
        /// 持有金額
        /// </summary>
        [SerializeField]
        Text haveMoneyTitle;
        [SerializeField]
        Text haveMoneyText;
        [SerializeField]
        Text haveMoneyUnit;

        /// <summary>
        /// 點擊修復選取按鈕事件
        /// </summary>
        public Action OnRepairSelectedClick;

        /// <summary>
        /// 點擊修復全部按鈕事件
        /// </summary>
        public Action OnRepairAllClick;

        protected override void Start()
        {
            base.Start();
            btnRepairSelected.Confrim.DownEvent.AddListener(RepairSelectedClick);
            // The label is looked up with GetComponentInChildren on every event, so the first Text
            // child is the one recoloured.
            btnRepairSelected.SelectEvent.AddListener(delegate ()
            {
                btnRepairSelected.GetComponentInChildren<Text>().color = Color.red;
            });
            btnRepairSelected.DeselectEvent.AddListener(delegate ()
            {
                btnRepairSelected.GetComponentInChildren<Text>().color = Color.white;
            });

            btnRepairAll.Confrim.DownEvent.AddListener(RepairAllClick);
            btnRepairAll.SelectEvent.AddListener(delegate ()
            {
                btnRepairAll.GetComponentInChildren<Text>().color = Color.red;
            });
            btnRepairAll.DeselectEvent.AddListener(delegate ()
            {
                btnRepairAll.GetComponentInChildren<Text>().color = Color.white;
            });
        }

        /// <summary>
        /// Parameter order matters: totals title, held-money title, currency unit, then the two
        /// button labels; the one unit string goes to both rows.
        /// </summary>
        public void SetUITText(string totalTitle, string haveTitle, string moneyUnit, string repairSelected, string repairAll)
        {
            btnRepairSelected.GetComponentInChildren<Text>().text = repairSelected;
            btnRepairAll.GetComponentInChildren<Text>().text = repairAll;
            totalMoneyTitle.text = totalTitle;
            haveMoneyTitle.text = haveTitle;
            totalMoneyUnit.text = moneyUnit;
            haveMoneyUnit.text = moneyUnit;
        }
        /// <summary>
        /// 更新修繕總消費金額
        /// </summary>
        public void UpdateTotalCost(int cost)
        {
            // Plain integer text, with no grouping or currency formatting; the unit sits in its
            // own Text.
            totalMoneyText.text = cost.ToString();
        }

        /// <summary>
        /// 更新修繕總消費金額文字顏色
        /// </summary>
        public void SetTotalCostTextColor(Color color)
        {
            totalMoneyText.color = color;
        }

        /// <summary>
        /// 更新持有金額
        /// </summary>
        public void UpdateHaveMoney(int money)
        {
            // Shown the same way as the cost, as a plain integer.
            haveMoneyText.text = money.ToString();
        }
        public void ShowRepairSelectedButton(bool active)
        {
            // Hides the whole button object, not just its label.
            btnRepairSelected.gameObject.SetActive(active);
        }
        private void RepairSelectedClick()
        {
            OnRepairSelectedClick?.Invoke();
        }

        private void RepairAllClick()
        {
            OnRepairAllClick?.Invoke();
        }
    }
}
