/*
 * Runs the smelting screen by building a SmeltController over the game data and player inventory,
 * then wiring it to the list, material-slot and tip widgets in both directions. Awake connects the
 * controller's events to the widgets and hands the controller to the list. Start connects widget
 * actions back to the controller, hides the material page, asks the controller to refresh, and
 * enters the list state. When the controller raises OpenInventory, an overlay inventory opens and
 * the item picked there is written into that slot. Confirming plays a blocking flash animation,
 * and only when it ends is the controller told the smelt finished.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UISmelt : UIForm
    {
        /// <summary>
        /// The states are cast to int and used as the ids passed to SetInput and EnterState, so
        /// each id picks which widget's selectable group has focus.
        /// </summary>
        private enum State { None, SmeltList, SmeltMaterial };

        [SerializeField] private WgSmeltList wgSmeltList;
        [SerializeField] private WgSmeltMaterials wgSmeltMaterials;
        [SerializeField] private WgSmeltCellTip wgMaterialTip;
        [SerializeField] private Image effectImage;
        /// <summary>
        /// Duration shared by the fade and the scale tweens in StartSmelt, so both end together.
        /// </summary>
        [SerializeField] private float EffectAnimatingTime;
        [DisplayName("動畫效果曲線")]
        [SerializeField] private AnimationCurve curve;
        [SerializeField] private GameObject emptyBlock;

        /// <summary>
        /// Pushed onto the input stack while the smelt animation plays so input goes to it instead
        /// of this screen, and popped when the animation completes.
        /// </summary>
        private EmptyController emptyController;
        private StringTableController StringTable;
        private SmeltController smeltController;

        protected override void Awake()
        {
            base.Awake();
            emptyController = new EmptyController();
            StringTable = new StringTableController();
            // Created in Awake so its events can be wired before Start calls UpdateView on it.
            smeltController = new SmeltController(Game.Data, Game.PlayData.PlayerInventory);
            smeltController.SetMaterialIcon += wgSmeltMaterials.SetCellIcon;
            smeltController.ShowMaterialCell += wgSmeltMaterials.ShowMaterialCell;
            smeltController.ShowMaterialPage += ShowMaterialPage;
            smeltController.OpenInventory += OpenInventory;
            smeltController.ShowMaterialTip += wgMaterialTip.UpdtaeView;
            smeltController.SetMaterialHint += wgSmeltMaterials.SetMaterialHint;
            // The Controller setter subscribes the list to the controller's view and scroll
            // events, so this must happen before the first UpdateView in Start.
            wgSmeltList.Controller = smeltController;

        }

        protected override void Start()
        {
            base.Start();
            wgSmeltList.EnterBlock += () => EnterState((int)State.SmeltList);
            wgSmeltMaterials.EnterBlock += () => EnterState((int)State.SmeltMaterial);
            // Registers each widget's input group under its state id; the EnterBlock handlers
            // above switch to that id when the widget is entered.
            SetInput((int)State.SmeltList, wgSmeltList.InputSelectable);
            SetInput((int)State.SmeltMaterial, wgSmeltMaterials.InputSelectable);
            wgSmeltMaterials.AutoFillAction += smeltController.AutoFill;
            wgSmeltMaterials.AutoReturnAction += smeltController.ReturnAllMaterials;
            wgSmeltMaterials.StartSmeltAction += StartSmelt;
            wgSmeltMaterials.OnCellClick += smeltController.OnMaterialClick;
            wgSmeltMaterials.OnCellCancel += smeltController.OnMaterialCancel;
            wgSmeltMaterials.OnCellSelect += smeltController.OnMaterialSelect;
            wgSmeltMaterials.OnCellDeselect += wgMaterialTip.Hide;
            // Order matters: the material page starts hidden, UpdateView fills the list, and only
            // then does focus go to the list.
            ShowMaterialPage(false);
            smeltController.UpdateView();
            EnterState((int)State.SmeltList);
        }

        protected override void OnDestroy()
        {
            // Detaches the handlers attached in Start, before the base teardown runs.
            wgSmeltMaterials.AutoFillAction -= smeltController.AutoFill;
            wgSmeltMaterials.AutoReturnAction -= smeltController.ReturnAllMaterials;
            wgSmeltMaterials.StartSmeltAction -= StartSmelt;
            wgSmeltMaterials.OnCellClick -= smeltController.OnMaterialClick;
            wgSmeltMaterials.OnCellCancel -= smeltController.OnMaterialCancel;
            wgSmeltMaterials.OnCellSelect -= smeltController.OnMaterialSelect;
            wgSmeltMaterials.OnCellDeselect -= wgMaterialTip.Hide;
            base.OnDestroy();
        }

        public void ShowMaterialPage(bool active)
        {
            wgSmeltMaterials.gameObject.SetActive(active);
        }

        private void OpenInventory(int idx, SmeltFormulaItem item)
        {
            // The overlay is opened first because both widgets below are created inside it and
            // close with it.
            var ui = Game.UI.Open<UIOverlay>();
            WgInventory InventoryPrefab = Game.Resource.Load<WgInventory>("UI/Widget/Forge/WgQuenchItemInventory.prefab");
            var inventory = ui.CreateWidget(InventoryPrefab);
            WgInventoryTip TipPrefab = Game.Resource.Load<WgInventoryTip>("UI/Widget/Team/WgInvnetoryTip.prefab");
            var tip = ui.CreateWidget(TipPrefab);

            List<InventoryType> inventoryTypes = new List<InventoryType>();
            // The list holds only the formula item's type, so the inventory offers only that kind
            // of material.
            inventoryTypes.Add(item.Type);

            SmeltInventoryController inventoryController = new SmeltInventoryController(
                Game.PlayData.PlayerInventory,
                inventoryTypes,
                item.MaterialLevel,
                item.AssignedMaterials);

            inventoryController.HideTip += tip.Hide;
            inventoryController.ShowTip += tip.ShowTip;
            // idx is the slot that asked for the inventory; the chosen item goes into that slot
            // and the material sound plays.
            inventoryController.SetMaterial += (itemEx) =>
            {
                smeltController.SetMaterial(idx, itemEx, true);
                new SoundEffect("ForgeMaterial").PlayOnce();
            };
            inventoryController.Close += ui.Close;

            // Runs once: the first cell-count change initialises the overlay's input with the
            // inventory's selectable, then the handler clears the whole delegate field so later
            // changes don't re-initialise it.
            inventory.OnCellCountChange += () =>
            {
                ui.Init(new List<UIInputSelectable>() { inventory.InputSelectable });
                inventory.OnCellCountChange = null;
            };
            // On close the inventory controller is detached from the tip, the overlay and the
            // view, and the material state is entered again so focus returns to the slots.
            ui.OnClose += () =>
            {
                if (inventoryController != null)
                {
                    inventoryController.HideTip -= tip.Hide;
                    inventoryController.ShowTip -= tip.ShowTip;
                    inventoryController.SetMaterial -= (itemEx) =>
                    {
                        smeltController.SetMaterial(idx, itemEx, true);
                        new SoundEffect("ForgeMaterial").PlayOnce();
                    };
                    inventoryController.Close -= ui.Close;
                    inventoryController.RemoveView(inventory);
                }
                OnStateEnter((int)State.SmeltMaterial);
            };
            // Called after every handler is attached, so any callbacks raised while the view is
            // filled reach them.
            inventoryController.AddView(inventory);
        }

        public void StartSmelt()
        {
            // If the controller rejects the current materials, only a dialog is shown; no effect,
            // input lock or SmeltFinish follows.
            if (!smeltController.CheckMaterials())
            {
                string text = StringTable["UISmeltNoMaterials"];
                Game.UI.ShowDialog(string.Empty, text, null, true);
                return;
            }

            // Shows the effect and the blocking panel and pushes the empty input controller, so
            // the player cannot act until OnComplete undoes all three.
            effectImage.gameObject.SetActive(true);
            emptyBlock.SetActive(true);
            Game.Input.Push(emptyController);
            new SoundEffect("QuenchFinish").PlayOnce();

            // OnComplete puts the image back to scale 1 and opaque red for the next run, unblocks
            // input, and only then reports the finished smelt to the controller.
            var animation = DOTween.Sequence().SetAutoKill().OnComplete(() =>
            {
                effectImage.gameObject.SetActive(false);
                effectImage.transform.localScale = Vector3.one;
                effectImage.color = new Color(1, 0, 0, 1);
                Game.Input.Pop(emptyController);
                emptyBlock.SetActive(false);
                smeltController.SmeltFinish();
            });

            // Fades the effect image's alpha to 0 over EffectAnimatingTime.
            var tween1 = DOTween.ToAlpha(() => effectImage.color, (c) => effectImage.color = c, 0, EffectAnimatingTime);
            // The tweened value runs from the current x scale to 1.8, and each step sets the scale
            // to curve.Evaluate of that value, so the curve is sampled on that range (for a start
            // scale of 1, from 1 to 1.8), not on 0 to 1.
            var tween2 = DOTween.To(() => effectImage.transform.localScale.x, (t) => effectImage.transform.localScale = Vector3.one * curve.Evaluate(t), 1.8f, EffectAnimatingTime);
            // Join makes the fade run alongside the scale tween, so the whole sequence lasts one
            // EffectAnimatingTime.
            animation.Append(tween2).Join(tween1);
            animation.Play();
        }
    }
}
