/*
 * Connects a UILoopVerticalScrollRect to an AchievementController. The controller reports a cell
 * count through OnUpdateView and asks for a reset through ResetScroll. The scroll rect asks the
 * controller to fill cells and handle clicks. The Controller setter moves these subscriptions from
 * the old controller to the new one, and OnDestroy removes them.
 */
namespace Fenratro.UI
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class WgAchievementList : UIBlock
    {
        [SerializeField]
        private UILoopVerticalScrollRect scrollRect;

        public Action OnCellCountChange;

        private AchievementController controller;

        public AchievementController Controller
        {
            get => controller;
            set
            {
                // Unsubscribes the old controller first so that handlers are never added twice.
                // Assigning null then returns early and leaves the field pointing at the old
                // controller.
                if(controller != null)
                {
                    controller.ResetScroll -= ResetScroll;
                    controller.OnUpdateView -= UpdateView;
                    scrollRect.OnUpdateCell -= controller.UpdateCell;
                    scrollRect.OnClickCell -= controller.OnCellClicked;
                    scrollRect.OnUpdateCell -= OnUpdateCell;
                    scrollRect.OnCellCountChange -= OnCellCountChange;
                    if (value == null) 
                        return;
                }
                controller = value;
                if (controller == null)
                    return;
                controller.OnUpdateView += UpdateView;
                controller.ResetScroll += ResetScroll;
                scrollRect.OnUpdateCell += controller.UpdateCell;
                scrollRect.OnClickCell += controller.OnCellClicked;
                scrollRect.OnUpdateCell += OnUpdateCell;
                // Adds the current value of OnCellCountChange, so that value must be set before
                // Controller is assigned if the scroll rect is to call it.
                scrollRect.OnCellCountChange += OnCellCountChange;
            }
        }

        protected override void OnDestroy()
        {
            if (controller != null)
            {
                controller.OnUpdateView -= UpdateView;
                controller.ResetScroll -= ResetScroll;
                scrollRect.OnUpdateCell -= controller.UpdateCell;
                scrollRect.OnClickCell -= controller.OnCellClicked;
                scrollRect.OnUpdateCell -= OnUpdateCell;
                scrollRect.OnCellCountChange -= OnCellCountChange;
            }
        }

        public void OnScroll(PointerEventData eventData)
        {
            scrollRect.OnScroll(eventData);
        }

        public void UpdateView(int count)
        {
            // Sets the count reported by the controller and rebuilds the visible cells.
            scrollRect.totalCount = count;
            scrollRect.RefillCells();
        }

        private void ResetScroll()
        {
            // Scrolls back to the first cell and clears the input selection.
            scrollRect.CurrentIndex = 0;
            InputSelectable.SetCurrent(null);
        }

        private void OnUpdateCell(UIScrollCellBase cell, int index)
        {
            // Registers each refreshed cell's GameObject with InputSelectable whenever that cell
            // is updated.
            if (InputSelectable != null)
            {
                InputSelectable.SetInputButton(cell.gameObject);
            }
        }
    }
}
