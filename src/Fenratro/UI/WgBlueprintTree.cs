/*
 * Hosts the blueprint tree view and relays the controller's GenerateTreeView event to it. It
 * detaches from the old controller when a new one is assigned, and from the current one when
 * destroyed.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.Events;

namespace Fenratro.UI
{
    public class WgBlueprintTree : UIBlock
    {
        [SerializeField]
        private WgTreeView blueprintTree;
        private BlueprintTreeController controller;

        public BlueprintTreeController Controller
        {
            get { return controller; }
            set
            {
                if (controller != null)
                {
                    controller.GenerateTreeView -= blueprintTree.GenerateTreeView;
                    if (value == null) return;
                }
                controller = value;
                controller.GenerateTreeView += blueprintTree.GenerateTreeView;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // When the tree view raises ResetInputs, this block's selectable resets its input
            // navigation.
            blueprintTree.ResetInputs += () => InputSelectable.ResetInputNavations();
        }

        protected override void OnDestroy()
        {
            if (controller != null)
            {
                controller.GenerateTreeView -= blueprintTree.GenerateTreeView;
            }
        }
    }
}
