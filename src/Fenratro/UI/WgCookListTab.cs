/*
 * A collapsible recipe group. CreateItems instantiates a WgCookListCell per recipe under
 * cellParent and passes each cell's click and selection out through onCellClick and onCellSelect.
 * Clicking the tab header hides or shows every cell, rotates the arrow with DOTween, and then
 * raises onClick so the owner can recount visible rows. The group starts expanded.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

namespace Fenratro.UI {
    /// <summary>
    /// 料理室Tab
    /// </summary>
    public class WgCookListTab : UIBlock {

        [SerializeField]
        Text tabText = null;
        [SerializeField]
        Image tabArrow = null;
        [SerializeField]
        WgButton tabButton = null;
        [SerializeField]
        Transform cellParent = null;
        [SerializeField]
        WgCookListCell cellPrefab = null;

        public bool ExpandState;

        public Action onClick;
        public Action<Vector3> onCellSelect;
        public Action<WgCookListCell> onCellClick;

        protected override void Awake() {
            base.Awake();
            ExpandState = true;//Tab 開啟
        }
        protected override void Start() {
            base.Start();
            tabButton.Confrim.DownEvent.AddListener(OnClick);
            tabButton.SelectEvent.AddListener(OnSelecte);
            tabButton.DeselectEvent.AddListener(OnDeselect);
        }

        void OnSelecte() {
            tabText.color = Color.red;
        }

        void OnDeselect() {
            tabText.color = Color.white;
        }

        void OnClick() {
            // Collapsing hides the cells and turns the arrow to 180 degrees; expanding shows them
            // and turns it back to 0. onClick fires after the cells change, so a listener sees the
            // new state.
            if (ExpandState) {
                ShowCells(false);
                RotateArrow(ArrowType.Up);
                ExpandState = false;
            } else {
                ShowCells(true);
                RotateArrow(ArrowType.Down);
                ExpandState = true;
            }
            onClick?.Invoke();
        }

        public void ShowCells(bool enabled) {
            // The true flag includes inactive cells, so collapsed rows are found again when
            // expanding.
            WgCookListCell[] wgCookCells = cellParent.GetComponentsInChildren<WgCookListCell>(true);
            if (wgCookCells.Length == 0) {
                return;
            }
            foreach (var cell in wgCookCells) {
                cell.SetCellActive(enabled);
            }
        }

        void RotateArrow(ArrowType type) {
            Vector3 rotation = Vector3.zero;
            switch (type) {
                case ArrowType.Up:
                    rotation = new Vector3(0, 0, 180);
                    break;
                case ArrowType.Down:
                    rotation = Vector3.zero;
                    break;
                default:
                    break;
            }
            // The arrow tweens to its target angle over half a second.
            tabArrow.transform.DORotate(rotation, 0.5f);
        }

        public void CreateItems(string itemId, string itemName) {
            WgCookListCell cell = Instantiate<WgCookListCell>(cellPrefab, cellParent);
            cell.SetData(itemId, itemName);
            cell.SetCellActive(true);
            // Each lambda captures its own cell, so the click and selection report that cell and
            // its world position.
            cell.Confrim.DownEvent.AddListener(() => { CellClick(cell); });
            cell.SelectEvent.AddListener(() => { onCellSelect.Invoke(cell.transform.position); });
        }

        public void CellClick(WgCookListCell cell) {
            onCellClick?.Invoke(cell);
        }
    }
}
