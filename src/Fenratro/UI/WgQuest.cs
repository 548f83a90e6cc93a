/*
 * The quest screen view. It builds a UIQuestController over the player's quest data and connects
 * it to the tabs, the recycling scroll list and the tip panel. The controller drives the list
 * through RefreshCells, which sets the cell count and redraws, and shows the tip through
 * UpdateTip. Tab presses go to the controller and hide the tip. Callbacks are wired in Awake and
 * the view registers itself with the controller in Start, so every handler exists before the
 * controller can reach the view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class WgQuest : UIBehaviour, IView<QuestData>
    {
        UIQuestController questController;

        [SerializeField]
        WgTabs tabs;
        [SerializeField]
        private UILoopVerticalScrollRect Scroll;
        [SerializeField]
        private WgQuestTip tip;
        [SerializeField]
        private Image selectEffect;
        [SerializeField]
        Fenratro.GameInput.InputNavigation def;

        //======================================================================
        #region IView<QuestData>
        //======================================================================
        public Controller<QuestData> Controller { get; set; }
        #endregion IView<QuestData>
        //======================================================================    

        //======================================================================
        #region UnityEvent
        //======================================================================
        protected override void Awake()
        {
            base.Awake();
            // Built from Game.PlayData.Quest, which must be loaded before Awake.
            questController = new UIQuestController(Game.PlayData.Quest);
            questController.RefreshCells += UpdateCells;
            questController.UpdateTip += UpdateTip;
            questController.DefNav += (bool open) =>
            {
            };
            // Starts hidden and is shown only when the controller sends tip data.
            tip.Hide();
            tabs.OnSelectButton = (idx) =>
            {
                questController.TabClick(idx);
                tip.Hide();
            };
            Scroll.OnSelectCell = CellEnter;
            // Cell contents are filled by the controller, so the view only tells the list how many
            // cells there are.
            Scroll.OnUpdateCell = questController.UpdateItem;
        }

        protected void Updaddte()
        {

        }

        protected override void Start()
        {
            // Registered after base Awake and this Awake's wiring, so controller updates find
            // their handlers set.
            questController.AddView(this);
            base.Start();
        }
        #endregion UnityEvent
        //======================================================================

        //======================================================================
        #region IView
        //======================================================================
        public void UpdateView(QuestData model)
        {

        }
        #endregion IView
        //======================================================================

        //======================================================================
        #region Quest
        //======================================================================
        void CellEnter(UIScrollCellBase cell, int index)
        {
        }

        void UpdateTip(string[] datas, List<QuestItem> sideQuest)
        {
            // Shows the panel before filling it with the quest lines and side quests.
            tip.Show();
            tip.UpdateTips(datas, sideQuest);
        }

        void UpdateCells(int count)
        {
            // The count must be set before RefreshCells so the list lays out the new number of
            // cells.
            Scroll.totalCount = count;
            Scroll.RefreshCells();
        }

        #endregion Quest
        //======================================================================
    }
}
