/*
 * Panel of material slots plus the auto-fill, auto-return and confirm buttons for smelting. It
 * holds no smelting logic of its own. Start subscribes to each slot's confirm, cancel, select and
 * deselect events and to each button press, and re-raises them as public actions carrying the slot
 * index. The owning screen connects those actions to its controller. Incoming calls set a slot's
 * icon, show or hide a slot, and fill the hint cell.
 */
using Fenratro.GameInput;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSmeltMaterials : UIBlock
    {
        /// <summary>
        /// A slot's position in this list is the index carried by the cell actions and expected by
        /// SetCellIcon and ShowMaterialCell.
        /// </summary>
        [SerializeField] private List<WgMaterial> cellList;
        [SerializeField] private GameObject materialHint;
        [SerializeField] private WgTipCell materialHintCell;
        [SerializeField] private WgButton btnConfirm;
        [SerializeField] private WgButton btnAutoFill;
        [SerializeField] private WgButton btnAutoReturn;

        public System.Action<int> OnCellClick;
        public System.Action<int> OnCellCancel;
        public System.Action<int, RectTransform> OnCellSelect;
        public System.Action OnCellDeselect;
        public System.Action AutoFillAction;
        public System.Action AutoReturnAction;
        public System.Action StartSmeltAction;

        protected override void Start()
        {
            base.Start();
            if (cellList.HasData())
            {
                for (int i = 0; i < cellList.Count; i++)
                {
                    // Copying i gives each lambda its own index; capturing the loop variable would
                    // leave every slot reporting the same value.
                    int idx = i;
                    cellList[idx].Confrim.DownEvent.AddListener(() => CellClick(idx));
                    cellList[idx].Cancel.DownEvent.AddListener(() => CellCancel(idx));
                    // Selection passes the slot's RectTransform along with its index so the tip
                    // can be placed over it.
                    cellList[idx].SelectEvent.AddListener(() => OnCellSelect?.Invoke(idx, cellList[idx].GetComponent<RectTransform>()));
                    cellList[idx].DeselectEvent.AddListener(() => OnCellDeselect?.Invoke());
                }
            }
            // The buttons are wired whether or not any slots are configured.
            btnAutoFill.Confrim.DownEvent.AddListener(AutoFill);
            btnAutoReturn.Confrim.DownEvent.AddListener(AutoReturn);
            btnConfirm.Confrim.DownEvent.AddListener(ConfirmClick);
        }

        protected override void OnDestroy()
        {
            if (cellList.HasData())
            {
                for (int i = 0; i < cellList.Count; i++)
                {
                    int idx = i;
                    cellList[idx].Confrim.DownEvent.RemoveListener(() => CellClick(idx));
                    cellList[idx].Cancel.DownEvent.RemoveListener(() => CellCancel(idx));
                    cellList[idx].SelectEvent.RemoveListener(() => OnCellSelect?.Invoke(idx, cellList[idx].GetComponent<RectTransform>()));
                    cellList[idx].DeselectEvent.RemoveListener(() => OnCellDeselect?.Invoke());
                }
            }
            btnAutoFill.Confrim.DownEvent.RemoveListener(AutoFill);
            btnAutoReturn.Confrim.DownEvent.RemoveListener(AutoReturn);
            btnConfirm.Confrim.DownEvent.RemoveListener(ConfirmClick);
            base.OnDestroy();
        }

        private void CellClick(int idx)
        {
            // The null-conditional invoke makes a press a no-op when nothing is subscribed; the
            // same holds for the other forwarders below.
            OnCellClick?.Invoke(idx);
        }

        private void CellCancel(int idx)
        {
            OnCellCancel?.Invoke(idx);
        }

        private void AutoFill()
        {
            AutoFillAction?.Invoke();
        }

        private void AutoReturn()
        {
            AutoReturnAction?.Invoke();
        }

        private void ConfirmClick()
        {
            StartSmeltAction?.Invoke();
        }

        public void SetCellIcon(int idx, Sprite sprite)
        {
            // Indexes outside the configured slots are ignored; for example, idx 5 with four slots
            // changes nothing.
            if (idx < 0 || idx >= cellList.Count)
            {
                return;
            }
            cellList[idx].SetImage(sprite);
        }

        public void ShowMaterialCell(int idx, bool active)
        {
            if (idx < 0 || idx >= cellList.Count)
            {
                return;
            }
            cellList[idx].gameObject.SetActive(active);
        }

        public void SetMaterialHint(string title, string text)
        {
            // Text_1 receives the title and Text_2 the body; the materialHint object itself is not
            // shown or hidden here.
            materialHintCell.Text_1 = title;
            materialHintCell.Text_2 = text;
        }
    }

}
