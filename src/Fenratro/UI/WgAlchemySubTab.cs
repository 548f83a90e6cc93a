/*
 * A collapsible sub-tab header. SetData fills its sprite, id and label and hooks the button's
 * events. Each confirm press flips the expanded state, shows or hides every list cell under
 * cellParent, tweens the arrow and then raises onSubTabClick. Selecting it tints the label and
 * icon red and reports the button's world position through onSubTabSelect; deselecting restores
 * white.
 */
using System;
using DG.Tweening;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgAlchemySubTab : UIBlock
    {
        [SerializeField]
        private WgButton tabButton;

        [SerializeField]
        private Image tabImage;

        [SerializeField]
        private Text tabText;

        [SerializeField]
        private Image tabArrow;

        [SerializeField]
        private Image newHintImage;

        [SerializeField]
        public Transform cellParent;

        public Action onSubTabClick;

        public Action<Vector3> onSubTabSelect;

        public Action<InputNavigation> AddToNavigation;

        private int tabId;

        public int TabID { get { return tabId; } }

        /// <summary>
        /// Set to true in Awake because cells start out visible, so the first click collapses.
        /// </summary>
        private bool ExpandState;

        protected override void Awake()
        {
            base.Awake();
            ExpandState = true;
        }

        protected override void Start()
        {
            // Destroys the Navigation component inherited from UIBlock as soon as the sub-tab
            // starts.
            Destroy(Navigation);
        }

        public void SetData(Sprite sprite, int id, string name)
        {
            tabImage.sprite = sprite;
            tabId = id;
            tabText.text = name;

            // CreateSubTabs calls this once for each new sub-tab. Each call adds one more listener
            // of each kind.
            tabButton.Confrim.DownEvent.AddListener(OnClick);
            tabButton.SelectEvent.AddListener(OnSelect);
            tabButton.DeselectEvent.AddListener(OnDeselect);
        }

        private void OnClick()
        {
            // Expanded: hide the cells and turn the arrow to 180°. Collapsed: show them and turn
            // it back to 0°. onSubTabClick fires after either branch.
            if (ExpandState)
            {
                ShowCells(false);
                RotateArrow(ArrowType.Up);
                ExpandState = false;
            }
            else
            {
                ShowCells(true);
                RotateArrow(ArrowType.Down);
                ExpandState = true;
            }
            onSubTabClick?.Invoke();
        }

        private void OnSelect()
        {
            tabText.color = Color.red;
            tabImage.color = Color.red;
            // WgAlchemyTabs wires this to needScroll, so selecting a header can scroll the list to
            // that position.
            onSubTabSelect?.Invoke(tabButton.transform.position);
        }

        private void OnDeselect()
        {
            tabText.color = Color.white;
            tabImage.color = Color.white;
        }

        private void ShowCells(bool enable)
        {
            // Inactive children are included, so every cell is reached whatever its current active
            // state.
            var cellList = cellParent.GetComponentsInChildren<WgAlchemyListCell>(true);

            if (cellList.Length != 0)
            {
                foreach (var cell in cellList)
                {
                    cell.SetCellActive(enable);
                }
            }
        }

        private void RotateArrow(ArrowType type)
        {
            Vector3 target = Vector3.zero;
            // Up turns the arrow half a turn about Z and Down returns it to 0°, rotating over 0.5
            // s from its current angle.
            if (type == ArrowType.Up)
            {
                target = new Vector3(0, 0, 180);
            }
            else
            {
                target = new Vector3(0, 0, 0);
            }

            tabArrow.transform.DORotate(target, 0.5f);
        }

        public void SetTabActive(bool enabled)
        {
            gameObject.SetActive(enabled);
        }

        /// <summary>
        /// WgAlchemyTabs switches this on when any blueprint cell created under this sub-tab is
        /// newly learned.
        /// </summary>
        public void ShowNewHint(bool enabled)
        {
            newHintImage.gameObject.SetActive(enabled);
        }
    }
}
