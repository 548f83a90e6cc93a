/*
 * Reforge screen that connects the WgReforge panel, the WgReforgeDetails view and a
 * ReforgeController through events. Clicking the item slot opens an overlay with a weapon
 * inventory, and picking an item puts its icon in the slot and hands the item to the controller.
 * Selecting or deselecting a reforge button updates or resets the details, and clicking one starts
 * the reforge. When the controller raises OpenReforgeResult, input is blocked while a
 * scale-and-fade effect plays, and then a result overlay opens whose confirm button empties the
 * slot. The controller only exists after Start, so every path that uses it depends on Start having
 * run.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIReforge : UIForm
    {
        [SerializeField]
        private WgReforge wgReforge;
        [SerializeField]
        private WgReforgeDetails wgDetails;
        [SerializeField]
        private Image effectImage;
        [SerializeField]
        private float EffectAnimatingTime;
        [SerializeField, DisplayName("動畫效果曲線")]
        private AnimationCurve curve;

        [SerializeField]
        private GameObject emptyBlock;

        private StringTableController StringTable;
        /// <summary>
        /// Built in Start from Game.Data. It is null before Start and after OnDestroy, which is why
        /// OnDestroy checks it before unhooking.
        /// </summary>
        private ReforgeController reforgeController;
        /// <summary>
        /// Pushed onto Game.Input while the result effect plays and popped in the sequence's
        /// OnComplete, so each push must be matched by that pop.
        /// </summary>
        private EmptyController emptyController;

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
            emptyController = new EmptyController();
        }

        protected override void Start()
        {
            base.Start();
            // Entering the panel's block puts the form back into the Reforge input state.
            wgReforge.EnterBlock += () => EnterState(State.Reforge);
            SetInput(State.Reforge, wgReforge.InputSelectable);
            EnterState(State.Reforge);
            // 锻造
            reforgeController = new ReforgeController(Game.Data);
            // Controller-to-view events: the controller decides what the panel and details show.
            reforgeController.SetItemDetails += wgDetails.SetInfo;
            reforgeController.ShowDetailsAction += ShowDetailsView;
            reforgeController.ShowButtonsAction += wgReforge.SetButtonsActive;
            reforgeController.ShowNoReforgeText += wgReforge.ShowNoReforgeText;
            reforgeController.OpenReforgeResult += OpenReforgeResult;
            reforgeController.SetButtonInteractable += wgReforge.SetButtonInteractable;
            // View-to-controller events: the slot opens or clears the inventory, and the buttons
            // pass their ReforgeType to the controller.
            wgReforge.onCellClick += OpenInventory;
            wgReforge.onCellCancel += CellCancel;
            wgReforge.onButtonSelect += reforgeController.UpdateDetails;
            wgReforge.onButtonDeselect += reforgeController.ResetDetails;
            wgReforge.onButtonClick += reforgeController.StartReforge;
            // The reforge buttons and the details view begin hidden.
            wgReforge.SetButtonsActive(false);
            ShowDetailsView(false);
        }

        protected override void OnDestroy()
        {
            // This unhooks the events the controller would otherwise still raise on this form and
            // its widgets.
            if (reforgeController != null)
            {
                reforgeController.SetItemDetails -= wgDetails.SetInfo;
                reforgeController.ShowDetailsAction -= ShowDetailsView;
                reforgeController.ShowButtonsAction -= wgReforge.SetButtonsActive;
                reforgeController.ShowNoReforgeText -= wgReforge.ShowNoReforgeText;
                reforgeController.OpenReforgeResult -= OpenReforgeResult;
                reforgeController.SetButtonInteractable -= wgReforge.SetButtonInteractable;
            }
            reforgeController = null;
            base.OnDestroy();
        }

        private void OpenInventory()
        {
            // A fresh overlay holds three widgets: the weapon inventory, an item tip and a hint
            // line.
            UIOverlay ui = Game.UI.Open<UIOverlay>();
            WgInventory prefab4 = Game.Resource.Load<WgInventory>("UI/Widget/Forge/WgQuenchItemInventory.prefab");
            WgInventory inventory = ui.CreateWidget(prefab4);
            var prefab = Game.Resource.Load<WgInventoryTip>("UI/Widget/Team/WgInvnetoryTip.prefab");
            WgInventoryTip tip = ui.CreateWidget(prefab);
            var prefab3 = Game.Resource.Load<WgInventoryHint>("UI/Widget/WgInventoryHint.prefab");
            WgInventoryHint inventoryHint = ui.CreateWidget(prefab3);

            List<InventoryType> inventoryTypes = new List<InventoryType>();
            inventoryTypes.Add(InventoryType.Weapon);
            // The inventory controller reads the player's inventory and drives the tip and the
            // slot through the events wired below.
            var inventoryController = new ReforgeInventoryController(Game.PlayData.PlayerInventory);
            inventoryController.HideTip += tip.Hide;
            inventoryController.ShowTip += tip.ShowTip;
            // Picking an item shows its icon in the slot, gives the item to the reforge controller
            // and plays a sound.
            inventoryController.SetItemImage += (itemEx) =>
            {
                wgReforge.SetIcon(itemEx.Item.Icon);
                reforgeController.SetItem(itemEx);

                Audio.SoundEffect effect = new Audio.SoundEffect("ForgeMaterial");
                effect.PlayOnce();
            };
            inventoryController.Close += ui.Close;
            // The overlay's input is set up once the inventory has cells. The handler then clears
            // itself, so later count changes do not reset the input.
            inventory.OnCellCountChange += () =>
            {
                ui.Init(new List<UIInputSelectable>() { inventory.InputSelectable });
                inventory.OnCellCountChange = null;
            };
            inventoryHint.SetText(StringTable["UIBlacksmithInventoryHint"]);

            // On close, the inventory controller is detached from the view and the form re-enters
            // the Reforge state.
            ui.OnClose += () =>
            {
                if (inventoryController != null)
                {
                    inventoryController.HideTip -= tip.Hide;
                    inventoryController.ShowTip -= tip.ShowTip;
                    inventoryController.SetItemImage -= (itemEx) =>
                    {
                        wgReforge.SetIcon(itemEx.Item.Icon);
                        reforgeController.SetItem(itemEx);

                        Audio.SoundEffect effect = new Audio.SoundEffect("ForgeMaterial");
                        effect.PlayOnce();
                    };
                    inventoryController.Close -= ui.Close;
                    inventoryController.RemoveView(inventory);
                }
                OnStateEnter((int)State.Reforge);
            };
            // The view is attached only after every handler and OnClose have been wired.
            inventoryController.AddView(inventory);
        }

        /// <summary>
        /// Cancel on the slot empties it: the icon is removed and the controller drops the chosen
        /// item.
        /// </summary>
        private void CellCancel()
        {
            wgReforge.SetIcon(null);
            reforgeController.ResetData();
        }

        private void ShowDetailsView(bool active)
        {
            if (active)
                wgDetails.Show();
            else
                wgDetails.Hide();
        }

        /// <summary>
        /// Plays the finish effect and then shows the result overlay. Both tweens run for
        /// EffectAnimatingTime, and the overlay opens only when the sequence completes.
        /// </summary>
        public void OpenReforgeResult(InventoryEx itemEx, Sprite sprite)
        {
            wgReforge.SetButtonsActive(false);
            effectImage.gameObject.SetActive(true);

            // The blocking object and the empty input controller keep the player from acting while
            // the effect runs.
            emptyBlock.SetActive(true);
            Game.Input.Push(emptyController);

            Audio.SoundEffect effect = new Audio.SoundEffect("ForgeFinish");
            effect.PlayOnce();

            var sequence = DOTween.Sequence();
            sequence
                .SetAutoKill(true)
                .OnComplete(() =>
                {
                    // This resets the effect image for the next run. The fade left alpha at 0 and
                    // the enlarge left a curve-driven scale, so both are restored.
                    effectImage.gameObject.SetActive(false);
                    effectImage.transform.localScale = Vector3.one;
                    effectImage.color = new Color(1, 1, 1, 1);
                    Game.Input.Pop(emptyController);
                    emptyBlock.SetActive(false);

                    UIOverlay ui = Game.UI.Open<UIOverlay>();
                    var prefab2 = Game.Resource.Load<WgQuenchFinal>("UI/Widget/Forge/WgQuenchFinalProperty.prefab");
                    WgQuenchFinal final = ui.CreateWidget(prefab2);
                    // Confirming the result clears the slot and the controller data, returns
                    // selection to the item cell and closes the overlay.
                    final.GetComponentInChildren<WgButton>().Confrim.DownEvent.AddListener(() =>
                    {
                        wgReforge.SetIcon(null);
                        reforgeController.ResetData();
                        wgReforge.SetCurrentSelect();
                        ui.Close();
                    });

                    final.SetTitle(StringTable["UIReforgeFinalTitle"]);
                    final.UpdtaeView(itemEx, sprite);
                    UIBlock block2 = final.GetComponent<UIBlock>();
                    // The overlay's input is limited to the result widget's block.
                    ui.Init(new List<UIInputSelectable>() { block2.InputSelectable });
                });

            // Fades the effect image's alpha from its current value to 0.
            Tweener fadeOut = DOTween.ToAlpha(
                 () => effectImage.color,
                 c => effectImage.color = c,
                 0,
                 EffectAnimatingTime)
                 ;

            // Tweens a value from the current x scale toward 1.8, but the setter applies
            // curve.Evaluate(t) uniformly, so the visible scale comes from the curve. For example,
            // a start of 1 gives t = 1.4 halfway, and the scale is curve(1.4) on all axes.
            Tweener effectToEnlarge = DOTween.To(
                 () => effectImage.transform.localScale.x,
                 t => effectImage.transform.localScale = Vector3.one * curve.Evaluate(t),
                 1.8f,
                 EffectAnimatingTime)
                 ;

            // Join makes the fade run alongside the enlarge, so both finish together and
            // OnComplete fires once.
            sequence
                .Append(effectToEnlarge)
                .Join(fadeOut);
            sequence.Play();
        }

        /// <summary>
        /// Reforge is cast to int as the state index for EnterState, SetInput and OnStateEnter.
        /// </summary>
        private enum State
        {
            None,
            Reforge
        }
    }
}
