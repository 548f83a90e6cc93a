/*
 * Hosts the achievement screen. Awake builds an AchievementController and a WgCollectionController
 * that share one StringTableController, subscribes to their events and hands each controller to
 * its list widget. Start registers three input blocks (tabs, achievement list, collection list),
 * sends tab confirms to both controllers, loads both for the current mode and begins in the tab
 * block. The collection controller drives the graph view through ShowGraph, CreateNode, ClearNode
 * and UpdateGraphImage. Only in AchievementMode.Total does the form push itself onto Game.Input
 * and close on Cancel.
 */
namespace Fenratro.UI
{
    using System;
    using Fenratro.Controller;
    using Fenratro.Data;
    using Fenratro.Utility;
    using UnityEngine;
    using UnityEngine.UI;

    public class UIAchievement : UIForm, INewHintView
    {
        [SerializeField]
        private UITabs wgTab;
        [SerializeField]
        private Transform tabParent;

        [SerializeField]
        private WgAchievementList wgAchievementList;
        [SerializeField]
        private WgCollectAchievementList wgCollectionList;
        [SerializeField]
        private GameObject graphView;
        [SerializeField]
        private Image graphImage;
        [SerializeField]
        private Transform nodeParent;
        [SerializeField]
        private WgAchievementNode nodePrefab;

        private StringTableController StringTable;
        private AchievementController AchievementController;
        private WgCollectionController CollectionController;
        private Action clearNewHint;

        public AchievementMode mode;
        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
            AchievementController = new AchievementController(Game.Data, Game.Blackboard, Game.Achievement, StringTable);
            AchievementController.SetTabNew += SetTabNewHint;
            AchievementController.ShowCollectionList += ShowCollectionList;
            wgAchievementList.Controller = AchievementController;

            CollectionController = new WgCollectionController(Game.Data, Game.Blackboard, Game.Achievement, StringTable);
            CollectionController.SetTabNew += SetTabNewHint;
            CollectionController.ShowCollectionList += ShowCollectionList;
            CollectionController.ShowGraph += (b) => graphView.gameObject.SetActive(b);
            CollectionController.CreateNode += CreateNode;
            CollectionController.ClearNode += ClearNode;
            CollectionController.UpdateGraphImage += UpdateGraphImage;
            wgCollectionList.Controller = CollectionController;
        }





        protected override void Start()
        {
            base.Start();
            if(mode == AchievementMode.Total)
            {
                Game.Input.Push(this);
            }
            wgTab.EnterBlock += () => EnterState(1);
            wgAchievementList.EnterBlock += () => EnterState(2);
            wgCollectionList.EnterBlock += () => EnterState(3);
            SetInput(1, wgTab.InputSelectable);
            SetInput(2, wgAchievementList.InputSelectable);
            SetInput(3, wgCollectionList.InputSelectable);
            // The controllers used here are created in Awake, which Unity runs before Start.
            wgTab.ConfrimDownEvent += AchievementController.OnTabChange;
            wgTab.ConfrimDownEvent += CollectionController.OnTabChange;
            AchievementController.LoadAchievement(mode);
            CollectionController.LoadAchievement(mode);
            // The collection list starts hidden. ShowCollectionList swaps it with the achievement
            // list later.
            wgCollectionList.gameObject.SetActive(false);
            EnterState(1);
        }

        /// <summary>
        /// Detaches the tab and new-hint handlers from the achievement controller and drops the
        /// reference before the base close.
        /// </summary>
        public override void Close()
        {
            wgTab.ConfrimDownEvent -= AchievementController.OnTabChange;
            AchievementController.SetTabNew -= SetTabNewHint;
            AchievementController = null;
            base.Close();
        }

        protected override void OnDestroy()
        {
            // Runs the callback stored by OnViewExit, if any.
            clearNewHint?.Invoke();
            // Pops only in Total mode, to match the push in Start.
            if (mode == AchievementMode.Total)
            {
                Game.Input.Pop(this);
            }
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // In other modes, Cancel falls through to base.OnKeyDown.
            if(mode == AchievementMode.Total && e.Key == Key.Cancel)
            {
                Close();
            }
            else if (e.Key == Key.NumberRight)
            {
                var index = AchievementController.PreviousOrNext(1);
                // The achievement controller returns -1 when there is no tab to move to, and then
                // the tab is left unchanged.
                if (index != -1)
                {
                    wgTab.ConfrimDown(index);
                }
            }
            else if (e.Key == Key.NumberLeft)
            {
                var index = AchievementController.PreviousOrNext(-1);
                if (index != -1)
                {
                    wgTab.ConfrimDown(index);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// The two lists are exclusive: showing one hides the other.
        /// </summary>
        private void ShowCollectionList(bool isShow)
        {
            wgAchievementList.gameObject.SetActive(!isShow);
            wgCollectionList.gameObject.SetActive(isShow);
        }

        #region Graph
        /// <summary>
        /// Spawns one graph node for the collection controller. Nodes are not tracked, and only
        /// ClearNode removes them.
        /// </summary>
        private void CreateNode(Sprite icon, Vector2 pos, bool isAchieved)
        {
            var node = Instantiate(nodePrefab, nodeParent, false);
            node.SetData(icon, isAchieved);
            node.transform.localPosition = pos;
            node.gameObject.SetActive(true);
        }

        /// <summary>
        /// Does nothing while the graph view is hidden. Otherwise it destroys every
        /// WgAchievementNode under nodeParent, inactive ones included, and then hides the view.
        /// With no nodes it returns early and the view stays shown.
        /// </summary>
        private void ClearNode()
        {
            if (!graphView.gameObject.activeSelf)
                return;
            var currentChildrens = nodeParent.GetComponentsInChildren<WgAchievementNode>(true);
            if (!currentChildrens.HasData())
                return;
            for (int i = currentChildrens.Length - 1; i >= 0; i--)
            {
                Destroy(currentChildrens[i].gameObject);
            }
            graphView.gameObject.SetActive(false);
        }

        private void UpdateGraphImage(Sprite sprite)
        {
            // A null sprite hides the image instead of showing an empty one.
            graphImage.sprite = sprite;
            graphImage.gameObject.SetActive(sprite != null);
        }

        #endregion

        #region ITop Hint

        /// <summary>
        /// Clears no-reward items on the achievement controller now. The given callback waits until
        /// OnDestroy.
        /// </summary>
        public void OnViewExit(Action callback)
        {
            AchievementController.ClearNoRewardItem();
            clearNewHint = callback;
        }

        private void SetTabNewHint(AchievementType type)
        {
            // Depends on AchievementType values matching tab indices. For example, a type with
            // value 2 marks the third tab.
            int index = (int)type;
            wgTab.ShowNewHintOnTab(index);
        }
        #endregion







    }

}
