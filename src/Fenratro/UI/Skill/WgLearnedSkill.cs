/*
 * Scrolling list view driven by a WgLearnedSkillController. The controller builds the item list
 * and reports its count through UpdateView(int), and the scroll then asks the controller to fill,
 * click, drag, select and deselect cells. Assigning Controller detaches every handler from the
 * previous controller before attaching the new one.
 */
using System;
using UnityEngine;

using Fenratro.Data;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    public class WgLearnedSkill : UIBlock, IView<Character>
    {

        [SerializeField]
        private UILoopVerticalScrollRect scroll;

        /// <summary>
        /// The scroll subscribes to whatever delegate this field holds when Controller is assigned,
        /// so set it before that; later reassignments of the field are not passed on.
        /// </summary>
        public Action OnCellCountChange;

        protected WgLearnedSkillController controller;

        public Controller<Character> Controller
        {
            get
            { return controller; }
            set
            {
                if (controller != null)
                {
                    controller.UpdateView -= UpdateView;
                    controller.RefreshNavigation -= RefreshNavigation;
                    scroll.OnUpdateCell -= controller.UpdateCell;
                    scroll.OnClickCell -= controller.ClickCell;
                    scroll.OnBeginDragCell -= controller.OnBeginDragItem;
                    scroll.OnDragCell -= controller.OnDragItem;
                    scroll.OnEndDragCell -= controller.OnEndDragItem;
                    scroll.OnCellCountChange -= OnCellCountChange;
                    scroll.OnSelectCell -= controller.SelectCell;
                    scroll.OnDeselectCell -= controller.DeselectCell;

                }
                // Any value that is not a WgLearnedSkillController leaves the controller null and
                // no handlers attached.
                controller = value as WgLearnedSkillController;
                if (controller != null)
                {
                    controller.UpdateView += UpdateView;
                    controller.RefreshNavigation += RefreshNavigation;
                    scroll.OnUpdateCell += controller.UpdateCell;
                    scroll.OnClickCell += controller.ClickCell;
                    scroll.OnBeginDragCell += controller.OnBeginDragItem;
                    scroll.OnDragCell += controller.OnDragItem;
                    scroll.OnEndDragCell += controller.OnEndDragItem;
                    scroll.OnCellCountChange += OnCellCountChange;
                    scroll.OnSelectCell += controller.SelectCell;
                    scroll.OnDeselectCell += controller.DeselectCell;

                }
            }
        }

        /// <summary>
        /// The argument is not read; the controller rebuilds from its own model and then calls back
        /// with a count.
        /// </summary>
        public void UpdateView(Character model)
        {
            controller.UpdateModelView ();
        }

        /// <summary>
        /// The total is set before RefreshCells so the scroll redraws the new number of cells.
        /// </summary>
        public void UpdateView(int count)
        {
            scroll.totalCount = count;
            scroll.RefreshCells ();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy ();
            controller?.RemoveView (this);
        }

        public void RefreshNavigation()
        {
            InputSelectable?.ResetInputNavations ();
        }

        public void ResetScroll()
        {
            // Refills the cells starting from index 0, returning the list to its top.
            scroll.RefillCells (0);
        }

        /// <summary>
        /// Hook for subclasses; the default does nothing.
        /// </summary>
        protected virtual void NodeClicked(Item item) { }

	}
}
