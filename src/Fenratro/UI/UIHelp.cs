/*
 * Runs the help screen: a catalog tree and a scrollable page, both driven by one HelpController
 * built in Awake. The controller's EntendTree event is routed to the catalog's ExtendTree, and its
 * OnHelpCellClick event fills the page, so this form only wires events and forwards input. Start
 * pushes the form onto Game.Input, builds the tree, registers the Tree and Close input states, and
 * opens the catalog entry chosen by GoTo. OnDestroy removes the subscriptions and pops the form.
 */
using Fenratro.Controller;
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIHelp : UIForm
    {
        private enum State
        {
            None,
            Tree,
            Close,
        }

        [SerializeField]
        private WgHelpCatalog wgCatalogTree;
        [SerializeField]
        private WgHelpPage wgHelpPage;
        [SerializeField]
        private UIBlock wgClose;
        [SerializeField]
        private WgButton btnClose;
        [SerializeField]
        private List<Sprite> CatalogSprite;

        private HelpController helpController;
        /// <summary>
        /// Read only in Start, so GoTo must be called before Start to choose the entry opened
        /// first; otherwise Game_Control is opened.
        /// </summary>
        private HelpCatalogType assignedType = HelpCatalogType.Game_Control;

        protected override void Awake()
        {
            base.Awake();
            InitController();
            btnClose.Confrim.DownEvent.AddListener(Close);
        }

        /// <summary>
        /// Any earlier controller is unhooked first, so a repeated call leaves no handler on a
        /// discarded instance. The constructor reads CatalogSprite[0] and CatalogSprite[1], so the
        /// list needs at least two sprites.
        /// </summary>
        private void InitController()
        {
            if (helpController != null)
            {
                helpController.OnHelpCellClick -= OnHelpCellClick;
                helpController.EntendTree -= wgCatalogTree.ExtendTree;
            }
            helpController = new HelpController(CatalogSprite[0], CatalogSprite[1]);
            helpController.OnHelpCellClick += OnHelpCellClick;
            helpController.EntendTree += wgCatalogTree.ExtendTree;
            wgCatalogTree.Controller = helpController;
        }

        protected override void Start()
        {
            base.Start();
            Game.Input.Push(this);
            // The tree is built before ExtendTreeNode runs, because the catalog's ExtendTree
            // returns without effect when no cell has the node's ID.
            helpController.UpdateTree();
            wgHelpPage.Init();

            wgCatalogTree.EnterBlock += () => EnterState((int)State.Tree);
            wgClose.EnterBlock += () => EnterState((int)State.Close);

            SetInput((int)State.Tree, wgCatalogTree.InputSelectable);
            SetInput((int)State.Close, wgClose.InputSelectable);

            EnterState((int)State.Tree);

            helpController.ExtendTreeNode(assignedType);
        }

        protected override void OnDestroy()
        {
            if (helpController != null)
            {
                helpController.OnHelpCellClick -= OnHelpCellClick;
                helpController.EntendTree -= wgCatalogTree.ExtendTree;
            }
            btnClose.Confrim.DownEvent.RemoveListener(Close);
            Game.Input.Pop(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Cancel closes the form, LT scrolls the page up one step and RT scrolls it down one step;
        /// every other key goes to the base navigation.
        /// </summary>
        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }
            if (e.Key == Key.LT)
            {
                wgHelpPage.Scroll(1f);
                return;
            }
            if (e.Key == Key.RT)
            {
                wgHelpPage.Scroll(-1f);
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Only a near-vertical push past 0.8 scrolls, one step per call; smaller tilts are
        /// ignored, and the base class is never called.
        /// </summary>
        public override void OnRightStickMove(Vector2 direction)
        {
            if (direction.y >= 0.8f)
            {
                wgHelpPage.Scroll(1f);
                return;
            }
            if (direction.y <= -0.8f)
            {
                wgHelpPage.Scroll(-1f);
                return;
            }
        }

        public void GoTo(HelpCatalogType type)
        {
            assignedType = type;
        }

        private void OnHelpCellClick(string title, Sprite sprite, List<HelpItem> items)
        {
            wgHelpPage.SetContent(title, sprite, items);
        }
    }
}
