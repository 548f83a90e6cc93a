/*
 * Runs the battle inventory panel: tab buttons with a shared highlight image, a looping vertical
 * item list and equipment slot cells. Awake wires each tab's select, deselect and confirm events
 * with that tab's index, and it maps the equip cells to EquipType. The Controller setter links the
 * list's cell callbacks to a BattleInventoryController and links the controller's refresh and size
 * queries back to this view. Start confirms tab 0, which calls controller.OnTabChanged, so a
 * controller must be assigned before Start runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.Controller;

namespace Fenratro.UI.Battle
{
    public class WgBattleInventory : UIBlock, IView<Inventory>
    {
        [SerializeField]
        private List<WgButton> tabs;

        [SerializeField]
        private Image highlighted;

        [SerializeField]
        private float duration = 0.2f;

        [SerializeField]
        private Text inventoryTypeName;

        [SerializeField]
        private UILoopVerticalScrollRect inventory;

        [SerializeField]
        private List<WgBufferCell> Equip;

        /// <summary>
        /// Keys are list position + 1 cast to EquipType, so Equip[0] maps to (EquipType)1. The
        /// inspector order of Equip must follow the enum.
        /// </summary>
        public Dictionary<EquipType, WgBufferCell> WgEquips { get; private set; }

        public WgTipCell wgWeight;

        public Action<int> TabSelectEvent;
        public Action<int> TabDeselectEvent;
        public Action<int> TabConfrimDownEvent;
        /// <summary>
        /// Raised whenever any equip cell is deselected.
        /// </summary>
        public Action EquipDeslsectEvent;

        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < tabs.Count; i++)
            {
                // The index is copied into a local so that each lambda captures its own value
                // instead of the shared loop variable.
                var index = i;
                var tab = tabs[index];

                tab.SelectEvent.AddListener(() => OnSelect(tab, index));
                tab.DeselectEvent.AddListener(() => OnDeselect(tab, index));
                tab.Confrim.DownEvent.AddListener(() => OnConfrimDown(tab, index));
            }

            WgEquips = new Dictionary<EquipType, WgBufferCell>();
            for (int i = 0; i < Equip.Count; i++)
            {
                var wgEquip = Equip[i];
                wgEquip.DeselectEvent.AddListener(() => EquipDeslsectEvent?.Invoke());
                WgEquips.Add((EquipType)(i + 1), wgEquip);
            }
        }

        /// <summary>
        /// Requires at least one tab and a controller that is already set, because ConfrimDown
        /// reaches controller.OnTabChanged.
        /// </summary>
        protected override void Start()
        {
            ConfrimDown(0);
        }

        public void SetTabEnable(int index,bool enabled=true)
        {
            tabs[index].Interactable = enabled;
        }

        public virtual void ConfrimDown(int index)
        {
            var next = tabs[index].gameObject;
            // Moves input focus to the tab when an input selectable exists, then runs the same
            // path as a confirm press.
            InputSelectable?.SetCurrent(next);
            OnConfrimDown(tabs[index], index);
        }

        private void OnSelect(WgButton tab, int index)
        {
            // Non-interactable tabs, as set through SetTabEnable, do not move the highlight.
            if (!tab.Interactable) return;
            tab.DoSharedImagePosition(highlighted, duration);
            tab.DoSharedImageTransition(highlighted, duration);
        }

        private void OnDeselect(WgButton tab, int index)
        {
            highlighted?.gameObject.SetActive(false);
        }

        private void OnConfrimDown(WgButton tab, int index)
        {
            // Confirming the tab that is already held down does nothing, so the tab change is not
            // raised twice.
            if (tab.HoldDown)
            {
                return;
            }

            // Afterwards exactly one tab, the pressed one, has HoldDown set.
            for (int i = 0; i < tabs.Count; i++)
            {
                var isTab = tabs[i] == tab;
                tabs[i].HoldDown = isTab;
            }
            tab.DoSharedImagePosition(highlighted, duration);

            TabConfrimDownEvent?.Invoke(index);
            // Listeners hear the change first, then the controller.
            controller.OnTabChanged(index);
        }

        private void SetTypeName(string typeName)
        {
            if (inventoryTypeName != null)
                inventoryTypeName.text = typeName;
        }

#region IView

        private BattleInventoryController controller;

        public Controller<Inventory> Controller
        {
            get => controller;

            set
            {
                // Detaches the previous controller first. With null, the method returns after
                // detaching and does not reassign the field.
                RemoveInventoryEvent();
                if (value == null) return;
                // The value must be a BattleInventoryController. Any other type makes the cast
                // null, and the next line then throws.
                controller = value as BattleInventoryController;
                controller.UpdateView += UpdateView;
                // These lambdas read the list's page and line sizes at call time, so the
                // controller always gets the current layout.
                controller.OnePageCount += () => inventory.OnePageCount;
                controller.OneLineCount += () => inventory.OneLineCount;
                inventory.OnUpdateCell += controller.UpdateCell;
                inventory.OnSelectCell += controller.SelectCell;
                inventory.OnDeselectCell += controller.DeselectCell;
                inventory.OnClickCell += controller.ClickCell;
                // OnUpdateCell has two subscribers that run in order: the controller first fills
                // the cell, then the view registers it for input navigation.
                inventory.OnUpdateCell += OnUpdateCell;
                inventory.OnBeginDragCell += controller.BeginDragItem;
                inventory.OnDragCell += controller.DragItem;
                inventory.OnEndDragCell += controller.EndDragItem;
                controller.SetTabName += SetTypeName;
            }
        }

        private void RemoveInventoryEvent()
        {
            if (controller != null)
            {
                controller.UpdateView -= UpdateView;
                controller.OnePageCount -= () => inventory.OnePageCount;
                controller.OneLineCount -= () => inventory.OneLineCount;
                controller.SetTabName -= SetTypeName;
                inventory.OnUpdateCell -= controller.UpdateCell;
                inventory.OnSelectCell -= controller.SelectCell;
                inventory.OnDeselectCell -= controller.DeselectCell;
                inventory.OnClickCell -= controller.ClickCell;
                inventory.OnUpdateCell -= OnUpdateCell;
                inventory.OnBeginDragCell -= controller.BeginDragItem;
                inventory.OnDragCell -= controller.DragItem;
                inventory.OnEndDragCell -= controller.EndDragItem;
            }
        }

        protected override void OnDestroy()
        {
            // Detaches handlers so the controller and the list stop calling into a destroyed view.
            RemoveInventoryEvent();
        }

        public void OnScroll(PointerEventData eventData)
        {
            inventory.OnScroll(eventData);
        }

        private void UpdateView(int count)
        {
            // Sets the new total before RefillCells so that the visible cells are rebuilt for that
            // count.
            inventory.totalCount = count;
            inventory.RefillCells();
        }

        private void OnUpdateCell(UIScrollCellBase cell, int index)
        {
            if (InputSelectable != null)
                InputSelectable.SetInputButton(cell.gameObject);
        }

        public void UpdateView(Inventory model)
        {
            // The model is ignored. The refresh goes through the controller with an empty name and
            // zero arguments.
            controller.UpdateInventoryView("", 0, 0);
        }
        #endregion
    }
}
