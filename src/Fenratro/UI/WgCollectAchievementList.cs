/*
 * Connects a recycling vertical scroll list to a swappable collection controller. The Controller
 * setter moves every scroll and controller event from the old controller to the new one.
 * UpdateView resizes and refills the list, and each refreshed cell is registered as an input
 * button for navigation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Fenratro.Controller;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgCollectAchievementList : UIBlock
    {
        #region UnityEngine

        [SerializeField]
        private UILoopVerticalScrollRect scrollRect = null;

        #endregion UnityEngine

        /// <summary>
        /// Its current value is handed to the scroll rect when Controller is set, so it must be
        /// assigned before the controller; later reassignment does not reach the scroll rect.
        /// </summary>
        public Action OnCellCountChange;

        private WgCollectionController controller;

        /// <summary>
        /// Removing every subscription before adding them again means setting the same controller
        /// twice leaves no duplicate handlers. Passing null after a controller was set removes the
        /// handlers and returns.
        /// </summary>
        public WgCollectionController Controller
        {
            get
            {
                return controller;
            }
            set
            {
                if (controller != null)
                {
                    controller.ResetScroll -= ResetScroll;
                    controller.OnUpdateView -= UpdateView;
                    scrollRect.OnUpdateCell -= controller.UpdateCell;
                    scrollRect.OnClickCell -= controller.OnCellClicked;
                    scrollRect.OnUpdateCell -= OnUpdateCell;
                    scrollRect.OnSelectCell -= controller.OnCellSelect;
                    scrollRect.OnDeselectCell -= controller.OnCellDeselect;
                    scrollRect.OnCellCountChange -= OnCellCountChange;

                    if (value == null)
                    {
                        return;
                    }
                }

                controller = value;
                if (controller == null)
                    return;
                controller.OnUpdateView += UpdateView;
                controller.ResetScroll += ResetScroll;
                scrollRect.OnUpdateCell += controller.UpdateCell;
                scrollRect.OnClickCell += controller.OnCellClicked;
                scrollRect.OnUpdateCell += OnUpdateCell;
                scrollRect.OnSelectCell += controller.OnCellSelect;
                scrollRect.OnDeselectCell += controller.OnCellDeselect;
                scrollRect.OnCellCountChange += OnCellCountChange;
            }
        }

        /// <summary>
        /// Detaches from the controller so it no longer calls into this destroyed block.
        /// </summary>
        protected override void OnDestroy()
        {
            if (controller != null)
            {
                controller.OnUpdateView -= UpdateView;
                controller.ResetScroll -= ResetScroll;
                scrollRect.OnUpdateCell -= controller.UpdateCell;
                scrollRect.OnClickCell -= controller.OnCellClicked;
                scrollRect.OnUpdateCell -= OnUpdateCell;
                scrollRect.OnSelectCell -= controller.OnCellSelect;
                scrollRect.OnDeselectCell -= controller.OnCellDeselect;
                scrollRect.OnCellCountChange -= OnCellCountChange;
            }
        }

        public void OnScroll(PointerEventData eventData)
        {
            scrollRect.OnScroll(eventData);
        }

        /// <summary>
        /// Sets the item count, then refills the list from index 0.
        /// </summary>
        public void UpdateView(int count)
        {
            scrollRect.totalCount = count;
            scrollRect.RefillCells(0);
        }

        /// <summary>
        /// Scrolls back to the first item and clears the current input selection.
        /// </summary>
        private void ResetScroll()
        {
            scrollRect.CurrentIndex = 0;
            InputSelectable.SetCurrent(null);
        }

        /// <summary>
        /// Recycled cells are registered again on every update so navigation reaches whichever
        /// items they now show.
        /// </summary>
        private void OnUpdateCell(UIScrollCellBase cell, int index)
        {
            if (InputSelectable != null)
            {
                InputSelectable.SetInputButton(cell.gameObject);
            }
        }
    }
}
