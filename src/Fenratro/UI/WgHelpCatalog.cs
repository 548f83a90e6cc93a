/*
 * Wraps the help tree view as an input block. The assigned HelpController's GenerateTreeView event
 * is forwarded to the tree list, and ExtendTree opens a node by firing its cell's confirm event as
 * if the cell had been pressed.
 */
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.UI
{
    public class WgHelpCatalog : UIBlock
    {
        [SerializeField]
        private WgTreeView helpTreeList;

        private HelpController controller;
        /// <summary>
        /// Moves the GenerateTreeView subscription from the old controller to the new one;
        /// assigning null while a controller is set only unsubscribes and keeps the old reference.
        /// </summary>
        public HelpController Controller
        {
            get => controller;
            set
            {
                if (controller != null)
                {
                    controller.GenerateTreeView -= helpTreeList.GenerateTreeView;
                    if (value == null)
                    {
                        return;
                    }
                }
                controller = value;
                if (controller == null)
                    return;
                controller.GenerateTreeView += helpTreeList.GenerateTreeView;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Rebuilds input navigation whenever the tree list asks, so navigation follows cells
            // that are added or removed.
            helpTreeList.ResetInputs += () => InputSelectable.ResetInputNavations();
        }

        protected override void OnDestroy()
        {
            if (controller != null)
            {
                controller.GenerateTreeView -= helpTreeList.GenerateTreeView;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Null nodes and IDs that have no cell are ignored.
        /// </summary>
        public void ExtendTree(TreeNode node)
        {
            if (node == null)
            {
                return;
            }

            var treeCell = helpTreeList.GetCell(node.ID);
            if (treeCell == null)
            {
                return;
            }

            treeCell?.Confrim?.DownEvent?.Invoke();
        }
    }
}
