/*
 * Binds a battle unit's skill list, a looping vertical scroll list, to a WgBattleSkillController.
 * The Controller setter unsubscribes every handler from the old controller, subscribes the same
 * set on the new one and shows its title. The controller pushes item counts back through
 * UpdateView(int) and asks for navigation resets through RefreshNavigation. OnDestroy unregisters
 * the view from the controller.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Battle;

namespace Fenratro.UI.Battle
{
    public class WgBattleSkill : UIBlock, IView<BattleUnit>
    {
        [SerializeField]
        private UILoopVerticalScrollRect scroll;

        [SerializeField]
        private Text title;

        /// <summary>
        /// The value this holds when Controller is assigned is what gets subscribed to the scroll
        /// list. Assign it before Controller, because later reassignments are not forwarded.
        /// </summary>
        public Action OnCellCountChange;

        protected WgBattleSkillController controller;
        public Controller<BattleUnit> Controller
        {
            get => controller;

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
                    scroll.OnSelectCell -= controller.OnSelectCell;
                    scroll.OnDeselectCell -= controller.OnDeselect;
                    scroll.OnCellCountChange -= OnCellCountChange;
                }

                // A value of another type leaves controller null, so the view stays unbound.
                controller = value as WgBattleSkillController;
                if (controller != null)
                {
                    controller.RefreshNavigation += RefreshNavigation;
                    controller.UpdateView += UpdateView;
                    scroll.OnUpdateCell += controller.UpdateCell;
                    scroll.OnClickCell += controller.ClickCell;
                    scroll.OnBeginDragCell += controller.OnBeginDragItem;
                    scroll.OnDragCell += controller.OnDragItem;
                    scroll.OnEndDragCell += controller.OnEndDragItem;
                    scroll.OnSelectCell += controller.OnSelectCell;
                    scroll.OnDeselectCell += controller.OnDeselect;
                    scroll.OnCellCountChange += OnCellCountChange;

                    if (title)
                    {
                        title.text = controller.TitleName;
                    }
                }
            }
        }

        /// <summary>
        /// The model is ignored. The controller rebuilds the view from its own state.
        /// </summary>
        public void UpdateView(BattleUnit model)
        {
            controller.UpdateModelView();
        }

        public void UpdateView(int count)
        {
            // The count must be set before RefillCells so that the list rebuilds with the new
            // number of cells.
            scroll.totalCount = count;
            scroll.RefillCells();
        }

        private void RefreshNavigation()
        {
            // Resets navigation only when an input selectable is present.
            if (InputSelectable)
            {
                InputSelectable.ResetInputNavations();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Lets the controller drop its reference to this view after the base cleanup has run.
            controller?.RemoveView(this);
        }
    }
}
