/*
 * Runs the quench screen: equipment goes in slot 0 and forge materials go in slots 1 and 2, and
 * the screen shows money, before and after properties, and a confirm button. Awake points the
 * QuenchController's callbacks at the WgQuench widget and at this form, and Start hooks the
 * widget's slot events back here. The controller therefore drives the view and the widget drives
 * the controller. Choosing a slot opens an overlay inventory filtered by slot. A confirmed quench
 * plays a scale-and-fade effect with input blocked, then shows the final properties in another
 * overlay.
 */
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIQuench : UIForm
    {
        private enum State
        {
            None,
            Quench,
        }

        [SerializeField]
        private WgQuench wgQuench;
        [SerializeField]
        private WgButton btnConfirm;
        [SerializeField]
        private Text textConfirm;
        [SerializeField]
        private WgInventoryTip wgMaterialTip;
        [SerializeField]
        private WgInventoryTip wgInventoryTip;
        [SerializeField]
        private Image wgErrorTip;
        [SerializeField]
        private GameObject emptyBlock;
        [SerializeField]
        private Image effectImage;
        /// <summary>
        /// Duration in seconds shared by the scale tween and the fade tween in OpenFinalProperty,
        /// which run together.
        /// </summary>
        [SerializeField]
        private float EffectAnimatingTime;
        /// <summary>
        /// Evaluated at the tweened value rather than at normalized time, and that value runs from
        /// the image's starting x scale up to 1.8. The curve must therefore cover that range.
        /// </summary>
        [SerializeField, DisplayName("動畫效果曲線")]
        private AnimationCurve curve;


        private QuenchController quenchController;
        private StringTableController StringTable;
        /// <summary>
        /// Pushed on Game.Input when the effect starts and popped in the tween's OnComplete.
        /// </summary>
        private EmptyController emptyController;

        protected override void Awake()
        {
            base.Awake();

            StringTable = new StringTableController();
            emptyController = new EmptyController();

            // Callbacks are assigned in Awake, which Unity runs before Start, so they are in place
            // when Start calls ComputePrice.
            quenchController = new QuenchController();
            quenchController.OpenFinalProperty = OpenFinalProperty;
            quenchController.SetConfirmState = SetConfirmState;
            quenchController.SetMaterialImage = wgQuench.SetCellImage;
            quenchController.UpdateBaseProperty = wgQuench.UpdateBaseProperty;
            quenchController.UpdateQuenchProperty = wgQuench.UpdateQuenchProperty;
            quenchController.ShowHole = wgQuench.ShowHole;
            quenchController.ShowCanNotQuenchTip = ShowErrorTip;
            quenchController.UpdateMoney = wgQuench.UpdateMoney;
        }

        protected override void Start()
        {
            wgQuench.EnterBlock += () => { EnterState((int)State.Quench); };
            SetInput((int)State.Quench, wgQuench.InputSelectable);
            EnterState((int)State.Quench);

            wgQuench.ShowTip += ShowTip;
            wgQuench.HideTip += HideTip;
            wgQuench.OpenInventory += OpenInventory;
            wgQuench.CancelItem += CancelItem;
            wgQuench.GetBuffState += GetBuffState;

            btnConfirm.Confrim.DownEvent.AddListener(StartQuench);

            textConfirm.text = StringTable["UIQuenchConfirm"];

            quenchController.ComputePrice();

            // The confirm button starts disabled; the controller's SetConfirmState callback is
            // what enables it.
            SetConfirmState(false);
        }

        public override void Close()
        {
            // Items are returned first. RemoveAllListeners then clears every handler on the
            // confirm DownEvent, StartQuench included.
            quenchController.ReturnInventory();

            wgQuench.OpenInventory -= OpenInventory;
            btnConfirm.Confrim.DownEvent.RemoveAllListeners();

            base.Close();
        }

        /// <summary>
        /// idx 0, the equipment slot, lists Weapon items, and any other idx lists Bonus_Forge
        /// items. A picked item is passed to the controller for that same idx and plays a sound.
        /// </summary>
        public void OpenInventory(int idx)
        {
            var ui = Game.UI.Open<UIOverlay>();
            var invPrefab = Game.Resource.Load<WgInventory>("UI/Widget/Forge/WgQuenchItemInventory.prefab");
            var inventory = ui.CreateWidget(invPrefab);
            var tipPrefab = Game.Resource.Load<WgInventoryTip>("UI/Widget/Team/WgInvnetoryTip.prefab");
            var tip = ui.CreateWidget(tipPrefab);
            var hintPrefab = Game.Resource.Load<WgInventoryHint>("UI/Widget/WgInventoryHint.prefab");
            var hint = ui.CreateWidget(hintPrefab);

            var types = new List<InventoryType>();
            if (idx == 0)
            {
                types.Add(InventoryType.Weapon);
            }
            else
            {
                types.Add(InventoryType.Bonus_Forge);
            }
            var inventoryController = new ForgeInventoryController(Game.PlayData.PlayerInventory, types);
            inventoryController.HideTip += tip.Hide;
            inventoryController.ShowTip += tip.ShowTip;
            inventoryController.SetMaterial += (itemEx) =>
            {
                quenchController.SetMaterial(idx, itemEx);

                SoundEffect se = new SoundEffect("ForgeMaterial");
                se.PlayOnce();
            };
            inventoryController.Close += ui.Close;

            // Runs once: the first cell-count change gives the overlay the inventory's selectable,
            // then the handler clears itself.
            inventory.OnCellCountChange += () =>
            {
                ui.Init(new List<GameInput.UIInputSelectable>() { inventory.InputSelectable });
                inventory.OnCellCountChange = null;
            };

            hint.SetText(StringTable["UIBlacksmithInventoryHint"]);

            // Unhooks the inventory controller and detaches its view, then re-enters this form's
            // Quench state.
            ui.OnClose += () =>
            {
                if (inventoryController != null)
                {
                    inventoryController.HideTip -= tip.Hide;
                    inventoryController.ShowTip -= tip.ShowTip;
                    inventoryController.SetMaterial -= (itemEx) =>
                    {
                        quenchController.SetMaterial(idx, itemEx);
                    };
                    inventoryController.Close -= ui.Close;

                    inventoryController.RemoveView(inventory);
                }
                OnStateEnter((int)State.Quench);
            };
            // AddView comes last, after every handler above is attached.
            inventoryController.AddView(inventory);
        }

        private void CancelItem(int idx)
        {
            quenchController.OnCellCancel(idx);
        }

        /// <summary>
        /// Locks the confirm button and input, then plays the effect. On completion it restores
        /// scale 1 and full alpha for the next run, unlocks, and opens the result overlay. Closing
        /// that overlay refreshes the controller and clears the widget's slots.
        /// </summary>
        public void OpenFinalProperty(InventoryEx itemEx, Sprite sprite)
        {
            btnConfirm.enabled = false;
            effectImage.gameObject.SetActive(true);
            emptyBlock.SetActive(true);
            Game.Input.Push(emptyController);
            var se = new SoundEffect("QuenchFinish");
            se.PlayOnce();
            var seq = DOTween.Sequence().SetAutoKill(true).OnComplete(() => {
                effectImage.gameObject.SetActive(false);
                effectImage.transform.localScale = Vector3.one;
                effectImage.color = new Color(1, 1, 1, 1);
                btnConfirm.enabled = true;
                Game.Input.Pop(emptyController);
                emptyBlock.SetActive(false);
                var ui = Game.UI.Open<UIOverlay>();
                var wgPrefabs = Game.Resource.Load<WgQuenchFinal>("UI/Widget/Forge/WgQuenchFinalProperty.prefab");
                var wg = ui.CreateWidget(wgPrefabs);
                wg.GetComponentInChildren<WgButton>().Confrim.DownEvent.AddListener(() => ui.Close());
                ui.OnClose += () => {
                    quenchController.RefreshView();
                    wgQuench.ResetView();
                };
                wg.SetTitle(StringTable["UIQuenchFinalTitle"]);
                wg.UpdtaeView(itemEx, sprite);

                var uiBlock = wg.GetComponent<UIBlock>();
                ui.Init(new List<GameInput.UIInputSelectable> { uiBlock.InputSelectable });
            });
            var alphaTweener = DOTween.ToAlpha(() => { return effectImage.color; }, c => effectImage.color = c, 0, EffectAnimatingTime);
            // Example: with the image at scale 1, the tweened value goes from 1 to 1.8 over
            // EffectAnimatingTime, and each step sets all three axes to curve.Evaluate of that
            // value. Join makes the fade to alpha 0 run over the same span.
            var tweener = DOTween.To(() => { return effectImage.transform.localScale.x; }, t => effectImage.transform.localScale = Vector3.one * curve.Evaluate(t), 1.8f, EffectAnimatingTime);
            seq.Append(tweener).Join(alphaTweener);

            seq.Play();
        }

        private void StartQuench()
        {
            // Ignores presses while the button is disabled, as during the effect or before the
            // controller allows a quench.
            if (!btnConfirm.enabled)
            {
                return;
            }

            quenchController.StartQuench();
        }

        private void SetConfirmState(bool enable)
        {
            btnConfirm.enabled = enable;
            // The navigation component is toggled as well and the links are rebuilt, so a disabled
            // button also drops out of the selection path.
            btnConfirm.GetComponent<GameInput.InputNavigation>().enabled = enable;
            wgQuench.InputSelectable.ResetInputNavations();
        }

        private void ShowTip(int idx, RectTransform rect)
        {
            // Slot 0 holds equipment and uses the inventory tip, while slots 1 and 2 use the
            // material tip. An empty slot hides both tips.
            InventoryEx itemEx = quenchController.GetCellItem(idx);
            if (itemEx != null)
            {
                if (idx == 0)
                {
                    wgInventoryTip.ShowTip(rect, itemEx);
                }
                else
                {
                    wgMaterialTip.ShowTip(rect, itemEx);
                }
            }
            else
            {
                wgInventoryTip.Hide();
                wgMaterialTip.Hide();
            }
        }

        private void HideTip()
        {
            wgInventoryTip.Hide();
            wgMaterialTip.Hide();
        }

        /// <summary>
        /// Inverts IsBuffExists, so true means the controller reports no such buff for that id and
        /// idx. WgQuenchAfter turns this into the new-buff marker.
        /// </summary>
        private bool GetBuffState(string id, int idx)
        {
            return !quenchController.IsBuffExists(id, idx);
        }

        private void ShowErrorTip(bool isShow)
        {
            // The text is set only when showing; hiding just deactivates the tip. Passing true
            // lets GetComponentInChildren find a Text that is inactive.
            if (isShow)
            {
                var content = StringTable["UIQuenchError"];
                wgErrorTip.GetComponentInChildren<Text>(true).text = content;
            }

            wgErrorTip.gameObject.SetActive(isShow);
        }
    }
}
