/*
 * Connects an inventory scroll list to an InventoryController in both directions. Assigning
 * Controller hooks the controller's refresh, page-size, line-size and reset requests to this view,
 * and routes the list's cell update, select, click and drag events to the controller. The
 * controller drives a redraw by passing a cell count to UpdateView, and the list uses that count
 * to refill its cells. Each cell the list refreshes is also registered with input navigation, and
 * scroll-wheel input received by the block is forwarded to the list.
 */
namespace Fenratro.UI
{
    using System;
    using Fenratro.Data;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class WgInventory : UIBlock, IScrollHandler, IView<Inventory>
    {
        #region Field
        /// <summary>
        /// 物品清單
        /// </summary>
        [SerializeField]
        private UILoopVerticalScrollRect inventory;
        /// <summary>
        /// Its current delegate value is copied into the list's event when Controller is assigned,
        /// so it must be set before that; reassigning it later does not reach the list.
        /// </summary>
        public Action OnCellCountChange;
        #endregion

        #region Property
        private InventoryController controller;
        public Controller<Inventory> Controller
        {
            get
            {
                return controller;
            }
            set
            {
                // The previous controller's hooks are detached before any new wiring takes place.
                if (controller != null)
                {
                    controller.UpdateView -= UpdateView;
                    controller.OnePageCount -= () => inventory.OnePageCount;
                    controller.OneLineCount -= () => inventory.OneLineCount;
                    controller.ResetScroll -= ResetScroll;
                    inventory.OnUpdateCell -= controller.UpdateCell;
                    inventory.OnSelectCell -= controller.SelectCell;
                    inventory.OnDeselectCell -= controller.DeselectCell;
                    inventory.OnClickCell -= controller.ClickCell;
                    inventory.OnUpdateCell -= OnUpdateCell;
                    inventory.OnCellCountChange -= OnCellCountChange;
                    inventory.OnBeginDragCell -= controller.BeginDragItem;
                    inventory.OnDragCell -= controller.DragItem;
                    inventory.OnEndDragCell -= controller.EndDragItem;
                    if (value == null)
                    {
                        return;
                    }
                }

                // A value that is not an InventoryController leaves the field null, so no events
                // get wired.
                controller = value as InventoryController;
                if (controller == null)
                    return;
                controller.UpdateView += UpdateView;
                controller.OnePageCount += () => inventory.OnePageCount;
                controller.OneLineCount += () => inventory.OneLineCount;
                controller.ResetScroll += ResetScroll;
                inventory.OnUpdateCell += controller.UpdateCell;
                inventory.OnSelectCell += controller.SelectCell;
                inventory.OnDeselectCell += controller.DeselectCell;
                inventory.OnClickCell += controller.ClickCell;
                // Runs alongside the controller's UpdateCell, so each refreshed cell is also made
                // reachable by input navigation.
                inventory.OnUpdateCell += OnUpdateCell;
                inventory.OnCellCountChange += OnCellCountChange;
                inventory.OnBeginDragCell += controller.BeginDragItem;
                inventory.OnDragCell += controller.DragItem;
                inventory.OnEndDragCell += controller.EndDragItem;
            }
        }
        #endregion
        #region Unity
        protected override void OnDestroy()
        {
            // Mirrors the detach step of the Controller setter.
            if (controller != null)
            {
                controller.UpdateView -= UpdateView;
                controller.OnePageCount -= () => inventory.OnePageCount;
                controller.OneLineCount -= () => inventory.OneLineCount;
                controller.ResetScroll -= ResetScroll;
                inventory.OnUpdateCell -= controller.UpdateCell;
                inventory.OnSelectCell -= controller.SelectCell;
                inventory.OnDeselectCell -= controller.DeselectCell;
                inventory.OnClickCell -= controller.ClickCell;
                inventory.OnUpdateCell -= OnUpdateCell;
                inventory.OnCellCountChange -= OnCellCountChange;
                inventory.OnBeginDragCell -= controller.BeginDragItem;
                inventory.OnDragCell -= controller.DragItem;
                inventory.OnEndDragCell -= controller.EndDragItem;
            }
        }
        public void OnScroll(PointerEventData eventData)
        {
            // Lets the wheel scroll the list when the scroll event arrives at this block rather
            // than at the list itself.
            inventory.OnScroll(eventData);
        }
        #endregion

        /// <summary>
        /// 更新道具清單
        /// </summary>
        public void UpdateView(Inventory model)
        {
            // Ignores the passed model and defers to the controller to rebuild the view.
            controller.UpdateInventoryView("", 0);
        }

        public void UpdateView(int count)
        {
            // The total has to be set before RefillCells so that the refill uses the new count.
            inventory.totalCount = count;
            inventory.RefillCells();
        }
        private void ResetScroll()
        {

        }

        private void OnUpdateCell(UIScrollCellBase cell, int index)
        {
            // InputSelectable may be unset, in which case cells are simply not added to
            // navigation.
            if (InputSelectable != null)
            {
                InputSelectable.SetInputButton(cell.gameObject);
            }
        }

    }
}
