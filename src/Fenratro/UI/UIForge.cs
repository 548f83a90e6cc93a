/*
 * Runs the forge screen: it switches input between a blueprint tree and a blueprint panel, relays
 * blueprint controller events to tips, an inventory overlay and a finish animation, and forwards
 * the confirm button to that controller. Awake builds both controllers once and hands each to its
 * widget, and a blueprint chosen in the tree is passed on to the blueprint controller. Show wires
 * the widget and button events and starts in the tree state with the panel hidden. Close calls
 * MaterialDontUse and then unwires. A finished forge plays the effect tween, then opens a result
 * overlay whose closing resets the blueprint.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIForge : UIForm
    {
        [SerializeField]
        private WgBlueprintTree blueprintTree;

        [SerializeField]
        private WgBlueprint blueprint;

        [SerializeField]
        private WgButton confirm;

        [SerializeField]
        private WgMaterialTip materialTip;

        [SerializeField]
        private WgMaterialTip cellTip;

        [SerializeField]
        private GameObject emptyBlock;

        [SerializeField]
        private Image effectImage;

        [SerializeField]
        private float EffectAnimatingTime;

        [DisplayName("動畫效果曲線")]
        [SerializeField]
        private AnimationCurve curve;

        /// <summary>
        /// Input states. Each value is cast to int for SetInput and EnterState, so BlueprintTree is
        /// 1 and BluePrint is 2.
        /// </summary>
        private enum State
        {
            None=0,BlueprintTree,BluePrint
        }

        #region UIForm

        BlueprintTreeController forgeContorller;

        BlueprintController blueprintController;

        /// <summary>
        /// Pushed onto the game input stack when the finish effect starts and popped in its
        /// OnComplete, so input goes to it while the effect plays.
        /// </summary>
        Controller.EmptyController emptyController;

        protected override void Awake()
        {
            base.Awake();
            emptyController = new Controller.EmptyController();
            InitializationController();
        }

        /// <summary>
        /// Subscribes this form to the blueprint controller's events, and setting each widget's
        /// Controller property lets the widget attach its own handlers. The blueprint widget must
        /// already be assigned when Awake runs, because its UpdateMoney is subscribed here.
        /// </summary>
        void InitializationController()
        {
            blueprintController = new BlueprintController();
            blueprintController.OpenInvnetory += OpenInventory;
            blueprintController.SetConfirmState += SetConfirmState;
            blueprintController.ShowMaterialTip += ShowTip;
            blueprintController.HideMaterialTip += HideTip;
            blueprintController.OpenFinalProperty += OpenFinalProperty;
            blueprintController.UpdateMoney += blueprint.UpdateMoney;
            blueprint.Controller = blueprintController;

            forgeContorller = new BlueprintTreeController();
            forgeContorller.OnBlueprintChange += OnBlueprintChange;
            blueprintTree.Controller = forgeContorller;
        }

        /// <summary>
        /// This is the only link between the two controllers: a blueprint chosen in the tree
        /// reaches the blueprint controller through here.
        /// </summary>
        private void OnBlueprintChange(ForgeItem forgeItem)
        {
            blueprintController.OnBlueprintChange(forgeItem);
        }

        private void EnterBlueprintTree() => EnterState((int)State.BlueprintTree);
        private void EnterBlueprint() => EnterState((int)State.BluePrint);

        /// <summary>
        /// Runs on every Show. RemoveListeners undoes these subscriptions on Close, so repeated
        /// Show calls don't stack handlers.
        /// </summary>
        void AddListeners()
        {
            blueprintTree.EnterBlock += EnterBlueprintTree;
            blueprint.EnterBlock += EnterBlueprint;

            confirm.Confrim.DownEvent.AddListener(ConfirmOnClick);
        }

        public override void Show()
        {
            AddListeners();
            base.Show();
            // The tree is refreshed before input is set up. Each widget's selectable is then
            // registered under its state, so EnterState can move focus between them.
            forgeContorller.UpdateBlueprintTree();
            SetInput((int)State.BlueprintTree, blueprintTree.InputSelectable);
            SetInput((int)State.BluePrint, blueprint.InputSelectable);
            // The panel starts hidden. WgBlueprint.UpdateMaterials makes it visible again once a
            // blueprint's materials arrive.
            blueprint.gameObject.SetActive(false);
            EnterState((int)State.BlueprintTree);
            // Because of the null-conditional, a missing string table entry gives null label text
            // instead of throwing.
            confirm.GetComponentInChildren<Text>().text = Game.Data.Get<StringTableItem>("UIAlchemyButtonForge1")?.StringValue;
        }

        private void RemoveListeners()
        {
            if (blueprintController != null)
            {
                blueprintController.OpenInvnetory -= OpenInventory;
                blueprintController.SetConfirmState -= SetConfirmState;
                blueprintController.ShowMaterialTip -= ShowTip;
                blueprintController.HideMaterialTip -= HideTip;
                blueprintController.OpenFinalProperty -= OpenFinalProperty;
                blueprintController.UpdateMoney -= blueprint.UpdateMoney;
            }

            if (forgeContorller != null)
            {
                forgeContorller.OnBlueprintChange -= OnBlueprintChange;
            }

            blueprintTree.EnterBlock -= EnterBlueprintTree;
            blueprint.EnterBlock -= EnterBlueprint;
            // RemoveAllListeners clears every listener on the confirm button's down event, not
            // only ConfirmOnClick.
            confirm.Confrim.DownEvent.RemoveAllListeners();
        }

        public override void Close()
        {
            // This is called while the controller events are still wired, so anything it raises is
            // handled before RemoveListeners detaches them.
            blueprintController.MaterialDontUse();
            RemoveListeners();

            base.Close();
        }

        public override void OnKeyDown(Controller.InputEventArgs e)
        {
            base.OnKeyDown(e);
        }

        #endregion UIForm

        /// <summary>
        /// Presses are ignored while the button is disabled, which includes the finish animation,
        /// since OpenFinalProperty turns the button off.
        /// </summary>
        public void ConfirmOnClick()
        {
            if (!confirm.Interactable)
                return;
            blueprintController.FinishForge();
        }

        /// <summary>
        /// Raised by the blueprint controller. The button's navigation component is enabled only
        /// while the button can be pressed.
        /// </summary>
        public void SetConfirmState(bool isOpen)
        {
            confirm.Interactable = isOpen;
            confirm.GetComponent<GameInput.InputNavigation>().enabled = isOpen;
        }

        /// <summary>
        /// A null item means the slot is empty, so the cell tip is used; a filled slot uses the
        /// material tip.
        /// </summary>
        public void ShowTip(RectTransform transform, BluePrintType type, EquipPart part, InventoryEx itemEx)
        {
            if (itemEx == null)
            {
                cellTip.ShowMaterialTip(transform, type, part, itemEx);
                return;
            }
            materialTip.ShowMaterialTip(transform, type, part, itemEx);
        }

        /// <summary>
        /// Both tips are hidden because either one could be showing.
        /// </summary>
        public void HideTip()
        {
            cellTip.Hide();
            materialTip.Hide();
        }

        /// <summary>
        /// Opens an overlay holding a forge inventory and its tip for material slot index. The
        /// lambdas capture index and type, so the item picked goes back to that same slot through
        /// SetMaterial and plays a sound.
        /// </summary>
        public void OpenInventory(int index, EquipPartType type, List<InventoryType> list)
        {
            UIOverlay ui = Game.UI.Open<UIOverlay>();
            WgInventory widget = Game.Resource.Load<WgInventory>("UI/Widget/Forge/WgForgeInventory.prefab");
            WgInventory inventory = ui.CreateWidget(widget);
            WgInventoryTip tipRes = Game.Resource.Load<WgInventoryTip>("UI/Widget/Team/WgInvnetoryTip.prefab");
            WgInventoryTip tip = ui.CreateWidget(tipRes);
            ForgeInventoryController inventoryController = new ForgeInventoryController(
                Game.PlayData.PlayerInventory, list);
            inventoryController.HideTip += tip.Hide;
            inventoryController.ShowTip += tip.ShowTip;
            inventoryController.SetMaterial += (itemEx) =>
            {
                blueprintController.SetMaterial(index, type, itemEx);
                SoundEffect sound = new SoundEffect("ForgeMaterial");
                sound.PlayOnce();
            };
            inventoryController.Close += ui.Close;
            // On the first cell-count change, the overlay's input is set to the inventory's
            // selectable. The callback then clears itself, so later changes don't set it up again.
            inventory.OnCellCountChange += () =>
            {
                ui.Init(new List<GameInput.UIInputSelectable>() { inventory.InputSelectable });
                inventory.OnCellCountChange = null;
            };
            // When the overlay closes, the inventory controller is detached from its view, and the
            // blueprint state is entered again so focus returns to the material slots.
            ui.OnClose += () =>
            {
                if (inventoryController != null)
                {
                    inventoryController.HideTip -= tip.Hide;
                    inventoryController.ShowTip -= tip.ShowTip;
                    inventoryController.SetMaterial -= (itemEx) =>
                    {
                        blueprintController.SetMaterial(index, type, itemEx);
                    };
                    inventoryController.Close -= ui.Close;
                    inventoryController.RemoveView(inventory);
                }
                OnStateEnter((int)State.BluePrint);
            };
            inventoryController.AddView(inventory);
        }

        /// <summary>
        /// Disables the confirm button and locks input, shows the effect image and plays the finish
        /// sound, then tweens the image. The result overlay appears only after the tween completes.
        /// </summary>
        public void OpenFinalProperty(InventoryEx itemEx)
        {
            confirm.Interactable = false;
            effectImage.gameObject.SetActive(true);
            emptyBlock.SetActive(true);
            // Pushed here and popped in OnComplete, so these two calls must stay paired.
            Game.Input.Push(emptyController);
            SoundEffect sound = new SoundEffect("ForgeFinish");
            sound.PlayOnce();

            Sequence seq =
                DOTween.Sequence()
                .SetAutoKill(true)
                .OnComplete(() => {
                    // Restores the image to scale one and full opacity, so the next forge starts
                    // from the same look.
                    effectImage.gameObject.SetActive(false);
                    effectImage.transform.localScale = Vector3.one;
                    effectImage.color = new Color(1, 1, 1, 1);
                    confirm.Interactable = true;
                    Game.Input.Pop(emptyController);
                    emptyBlock.SetActive(false);
                    UIOverlay ui = Game.UI.Open<UIOverlay>();
                    WgForgeFinal widget = Game.Resource.Load<WgForgeFinal>("UI/Widget/Forge/WgFinalProperty.prefab");
                    WgForgeFinal finalTip = ui.CreateWidget(widget);
                    finalTip.GetComponentInChildren<WgButton>().Confrim.DownEvent.AddListener(delegate { ui.Close(); });
                    // Closing the result overlay resets the blueprint for the next forge.
                    ui.OnClose += () =>
                    {
                        blueprintController.ResetBlueprint();
                    };
                    finalTip.UpdtaeView(itemEx);
                    var block = finalTip.GetComponent<UIBlock>();
                    ui.Init(new List<GameInput.UIInputSelectable>() { block.InputSelectable });
                });

            Tweener alpha = DOTween.ToAlpha(() => effectImage.color, c => effectImage.color = c, 0.0f, EffectAnimatingTime);

            // Tweens a float from the image's current x scale to 1.8 over EffectAnimatingTime.
            // Each step sets a uniform scale of curve.Evaluate(value), so the curve decides the
            // real size; at the end the scale is curve.Evaluate(1.8).
            Tweener scal = DOTween.To(() => effectImage.transform.localScale.x,
                (t) => effectImage.transform.localScale = Vector3.one * curve.Evaluate(t), 1.8f, EffectAnimatingTime);

            // Join runs the fade alongside the scale, so both take EffectAnimatingTime and
            // OnComplete fires once both have ended.
            seq.Append(scal).Join(alpha);
            seq.Play();
        }
    }
}
