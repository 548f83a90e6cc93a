/*
 * Presents the quench slots, the before and after property panels and the money display. Slot 0 is
 * the equipment button, and slots 1 and 2 are material cells. Each button's confirm, cancel,
 * select and deselect events become callbacks carrying that slot index. The owning form supplies
 * these callbacks, and the controller calls the public update methods back into this widget.
 * Material cells start hidden and appear only through ShowHole.
 */
using Fenratro.GameInput;
using Fenratro.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuench : UIBlock
    {
        [SerializeField]
        private WgQuenchBefore beforeProperty;
        [SerializeField]
        private WgQuenchAfter afterProperty;
        [SerializeField]
        private WgButton item;
        [SerializeField]
        private Image itemIcon;
        [SerializeField]
        private WgButton firstMaterialCell;
        [SerializeField]
        private Image firstMaterialBaseIcon;
        [SerializeField]
        private Image firstMaterialIcon;
        [SerializeField]
        private WgButton SecondMaterialCell;
        [SerializeField]
        private Image secondMaterialBaseIcon;
        [SerializeField]
        private Image secondMaterialIcon;
        [SerializeField]
        private WgTipCell haveMoney;
        [SerializeField]
        private WgTipCell costMoney;

        private List<WgMaterial> materials = new List<WgMaterial>();

        public Action<int> OpenInventory;
        public Action<int> CancelItem;
        public Action<int, RectTransform> ShowTip;
        public Action HideTip;
        /// <summary>
        /// Asked with a buff id and an index whether that buff should be marked as new.
        /// </summary>
        public Func<string, int, bool> GetBuffState;

        protected override void Start()
        {
            base.Start();

            item.Confrim.DownEvent.AddListener(() => { OpenInventory?.Invoke(0); });
            item.Cancel.DownEvent.AddListener(() => { CancelItem?.Invoke(0); });
            item.SelectEvent.AddListener(() => { ShowTip?.Invoke(0, item.GetComponent<RectTransform>()); });
            item.DeselectEvent.AddListener(() => { HideTip?.Invoke(); });

            firstMaterialCell.Confrim.DownEvent.AddListener(() => { OpenInventory?.Invoke(1); });
            firstMaterialCell.Cancel.DownEvent.AddListener(() => { CancelItem.Invoke(1); });
            firstMaterialCell.SelectEvent.AddListener(() => { ShowTip?.Invoke(1, item.GetComponent<RectTransform>()); });
            firstMaterialCell.DeselectEvent.AddListener(() => { HideTip?.Invoke(); });
            firstMaterialCell.gameObject.SetActive(false);

            SecondMaterialCell.Confrim.DownEvent.AddListener(() => { OpenInventory?.Invoke(2); });
            SecondMaterialCell.Cancel.DownEvent.AddListener(() => { CancelItem.Invoke(2); });
            SecondMaterialCell.SelectEvent.AddListener(() => { ShowTip?.Invoke(2, item.GetComponent<RectTransform>()); });
            SecondMaterialCell.DeselectEvent.AddListener(() => { HideTip?.Invoke(); });
            SecondMaterialCell.gameObject.SetActive(false);
        }

        public void UpdateBaseProperty(InventoryEx equip)
        {
            // A null equipment hides the before panel instead of clearing it.
            if (equip == null)
            {
                beforeProperty.gameObject.SetActive(false);
                return;
            }
            beforeProperty.UpdtaeView(equip);
            beforeProperty.gameObject.SetActive(true);
        }

        public void UpdateQuenchProperty(List<BufferItem> initialBuff, BufferItem first, BufferItem second)
        {
            if (initialBuff == null && first == null && second == null)
            {
                afterProperty.gameObject.SetActive(false);
                return;
            }

            // The first buff is checked with index 0 and the second with index 1. A null buff
            // gives false, and a missing GetBuffState gives null, which WgQuenchAfter reads as no
            // marker change.
            var firstState = first == null ? false : GetBuffState?.Invoke(first.Id, 0);
            var secondState = second == null ? false : GetBuffState?.Invoke(second.Id, 1);
            afterProperty.UpdtaeView(initialBuff, first, second, firstState, secondState);
            afterProperty.gameObject.SetActive(true);
        }

        /// <summary>
        /// A null sprite keeps the icon but sets its alpha to 0. In material slots the dim base
        /// icon (gray 0.25) shows only when a base sprite is given and no material sprite is, so an
        /// empty slot shows its placeholder and a filled slot hides it. Any other idx does nothing.
        /// </summary>
        public void SetCellImage(int idx, Sprite sprite, Sprite baseSprite)
        {
            switch (idx)
            {
                case 0:
                    itemIcon.sprite = sprite;
                    itemIcon.color = (sprite == null) ? new Color(1f, 1f, 1f, 0) : new Color(1f, 1f, 1f, 1);
                    break;
                case 1:
                    firstMaterialIcon.sprite = sprite;
                    firstMaterialIcon.color = (sprite == null) ? new Color(1f, 1f, 1f, 0) : new Color(1f, 1f, 1f, 1);
                    firstMaterialBaseIcon.sprite = baseSprite;
                    firstMaterialBaseIcon.color = (baseSprite == null || sprite != null) ? new Color(0.25f, 0.25f, 0.25f, 0f) : new Color(0.25f, 0.25f, 0.25f, 1);
                    break;
                case 2:
                    secondMaterialIcon.sprite = sprite;
                    secondMaterialIcon.color = (sprite == null) ? new Color(1f, 1f, 1f, 0) : new Color(1f, 1f, 1f, 1);
                    secondMaterialBaseIcon.sprite = baseSprite;
                    secondMaterialBaseIcon.color = (baseSprite == null || sprite != null) ? new Color(0.25f, 0.25f, 0.25f, 0f) : new Color(0.25f, 0.25f, 0.25f, 1);
                    break;
            }
        }

        public void ResetView()
        {
            // Clears slots 0 to 2 inclusive, hides both material cells and moves the selection
            // back to the equipment button.
            for(int i = 0; i <= 2; i++)
            {
                SetCellImage(i, null, null);
            }
            firstMaterialCell.gameObject.SetActive(false);
            SecondMaterialCell.gameObject.SetActive(false);

            InputSelectable.SetCurrent(item.gameObject);
        }

        public void ShowHole(int count)
        {
            firstMaterialCell.gameObject.SetActive(false);
            SecondMaterialCell.gameObject.SetActive(false);

            // A count of 0 hides both cells, 1 shows the first, and 2 or more shows both;
            // navigation is then rebuilt for the visible set.
            if(count >= 1)
            {
                firstMaterialCell.gameObject.SetActive(true);
            }
            if(count >= 2)
            {
                SecondMaterialCell.gameObject.SetActive(true);
            }

            InputSelectable.ResetInputNavations();
        }

        public void UpdateMoney(int have, int costs)
        {
            haveMoney.Text_2 = have.ToString();
            costMoney.Text_2 = costs.ToString();

            haveMoney.Color_2 = Color.green;
            // Cost turns red only when it exceeds the money held: with 100 held, a cost of 150 is
            // red and a cost of 100 is green.
            costMoney.Color_2 = costs > have ? Color.red : Color.green;
        }
    }
}
