/*
 * Collapsible tab header for a quest list: a click toggles all WgQuestCell children under
 * cellParent between shown and hidden, then reports the tab's index through onCkick. Selection
 * turns the label red, asks the owner to scroll to the tab and forwards onSelect, and deselection
 * reverts to white and forwards onDeselect. The label text comes from getStringTable, which must
 * be set before Start runs or the label is left null.
 */
using Fenratro.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuestTab : UIBlock
    {
        /// <summary>
        /// Starts true, so the first click collapses the tab.
        /// </summary>
        public bool ExpandState;
        [SerializeField]
        private int TabIndex;
        [SerializeField]
        private WgButton tab;
        [SerializeField]
        private Text tabText;
        [SerializeField]
        private Transform cellParent;
        [SerializeField]
        private Image selectSprite;
        private Vector2 defaultPosition = new Vector2(5000, 5000); //以取“無限大”的常量

        public Action<int> onCkick = null;
        public Action onSelect = null;
        public Action onDeselect = null;
        public Action showCells = null;
        public Action hideCells = null;
        public Action<Vector3> needScroll = null;

        public Func<string, string> getStringTable = null;
        protected override void Awake()
        {
            base.Awake();
            ExpandState = true;
        }

        protected override void Start()
        {
            ExpandState = true;
            tab.Confrim.DownEvent.AddListener(OnClick);
            tab.SelectEvent.AddListener(OnSelecte);
            tab.DeselectEvent.AddListener(OnDeselect);
            // Indexes 0 and 1 get their own keys; any other value, negatives included, uses
            // UIQuestMapTab3.
            if (TabIndex == 0)
            {
                tabText.text = getStringTable?.Invoke("UIQuestMapTab1");
            }
            else if (TabIndex == 1)
            {
                tabText.text = getStringTable?.Invoke("UIQuestMapTab2");
            }
            else
            {
                tabText.text = getStringTable?.Invoke("UIQuestMapTab3");
            }
        }
        protected override void OnDestroy()
        {
            tab.Confrim.DownEvent.RemoveListener(OnClick);
            tab.SelectEvent.RemoveListener(OnSelecte);
            tab.DeselectEvent.RemoveListener(OnDeselect);
        }
        private void OnSelecte()
        {
            // needScroll receives the tab's world position before onSelect fires.
            needScroll?.Invoke(tab.transform.position);
            tabText.color = Color.red;
            onSelect?.Invoke();
        }
        private void OnDeselect()
        {
            tabText.color = Color.white;
            onDeselect?.Invoke();
        }

        private void OnClick()
        {
            // The highlight sprite moves to this tab on every click, whether the tab expands or
            // collapses.
            selectSprite.transform.position = tab.transform.position;
            if (ExpandState)
            {
                HideCells();
                ExpandState = false;
            }
            else
            {
                ShowCells();
                ExpandState = true;
            }
            // The index is reported after ExpandState has flipped, so listeners see the new state.
            onCkick?.Invoke(TabIndex);
        }
        public void ShowCells()
        {
            // Passing true includes inactive children, so cells hidden by HideCells are found
            // again.
            WgQuestCell[] cells = cellParent.GetComponentsInChildren<WgQuestCell>(true);
            if (cells.Length != 0)
            {
                foreach (var item in cells)
                {
                    item.SetCellActive(true);
                }
            }
        }

        public void HideCells()
        {
            WgQuestCell[] cells = cellParent.GetComponentsInChildren<WgQuestCell>(true);
            if (cells.Length != 0)
            {
                foreach (var item in cells)
                {
                    item.SetCellActive(false);
                }

            }
        }

        public void ShowSelectImage(bool active)
        {
            selectSprite.gameObject.SetActive(active);
        }
    }
}
