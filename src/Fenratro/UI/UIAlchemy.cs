/*
 * Runs the alchemy, cooking and forging screen: a tab strip picks a recipe category, a list shows
 * its recipes, and a material panel confirms a craft. Start wires the three widgets to each other
 * and to an AlchemyController, which holds recipe and inventory data. Tab clicks rebuild the list
 * through CreateItems, cell clicks fill the material and detail panels, and confirming runs
 * StartMaking. StartMaking blocks input, plays a scale-and-fade effect, and only when that tween
 * completes does it consume materials, add the product and show a tip. In cook mode the form also
 * owns an input-stack entry and FSM events that Start opens and OnDestroy closes.
 */
using BehaviourMachine;
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIAlchemy : UIForm, INewHintView
    {
        /// <summary>
        /// When set, Start loads data with only the third LoadData flag true, sends UIOPEN and
        /// pushes this form on the input stack. OnDestroy pops it and sends FINISHED, and Cancel
        /// closes the form.
        /// </summary>
        [SerializeField]
        [DisplayName("烹飪介面")]
        public bool isUICook;

        [SerializeField]
        [DisplayName("啟用鍛造頁面")]
        public bool forgeActive;

        [DisplayName("Tab區塊")]
        [SerializeField]
        private WgAlchemyTabs wgTabs;

        [SerializeField]
        [DisplayName("List區塊")]
        private WgAlchemyList wgList;

        [DisplayName("配方列表ScrollRect")]
        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        [DisplayName("材料列表")]
        private WgMaterialList wgMaterialList;

        [DisplayName("說明視窗")]
        [SerializeField]
        private WgItemDetails wgItemDetails;

        [DisplayName("製作完成Tip")]
        [SerializeField]
        private WgAlchemyTip wgTip;

        [SerializeField]
        [DisplayName("物品預設圖片")]
        private Sprite nullImage;

        /// <summary>
        /// Shown only while the crafting effect plays, together with emptyController on the input
        /// stack.
        /// </summary>
        [SerializeField]
        private GameObject emptyBlock;

        [DisplayName("背景圖片")]
        [SerializeField]
        private Image BackgroundImage;

        /// <summary>
        /// CreateItems uses index 0 for both drug and poison tabs, 1 for cooking and 2 for forging,
        /// so at least three sprites are needed.
        /// </summary>
        [SerializeField]
        [DisplayName("背景圖片")]
        private List<Sprite> BackgroundSprites;

        [SerializeField]
        [DisplayName("效果圖片")]
        private Image EffectImage;

        /// <summary>
        /// StartMaking only ever uses index 0.
        /// </summary>
        [SerializeField]
        [DisplayName("效果圖片")]
        private List<Sprite> EffectSprites;

        [SerializeField]
        [DisplayName("效果持續時間")]
        private float EffectAnimatingTime;

        [SerializeField]
        [DisplayName("動畫效果曲線")]
        private AnimationCurve curve;

        private AlchemyController alchemyController;
        private StringTableController stringTableController;
        private EmptyController emptyController;

        /// <summary>
        /// Number of cells plus sub-tabs under the list content, counted again by
        /// OnListCountChanged.
        /// </summary>
        private int listCount;
        /// <summary>
        /// Normalized step that NeedScroll moves the scroll view by per selection; only recomputed
        /// when there are at least 8 entries.
        /// </summary>
        private float scrollValue;
        /// <summary>
        /// Screen-space y bounds above and below which keyboard or pad selection scrolls the list;
        /// scaled from a 1080-pixel-high layout.
        /// </summary>
        private float maxHeight;
        private float minHeight;

        private float screenRatio;

        /// <summary>
        /// Replaced on every tab change in CreateItems and played by StartMaking; null until the
        /// first tab is built.
        /// </summary>
        private SoundEffect sound;

        /// <summary>
        /// Callback handed over through OnViewExit and invoked once when the form is destroyed.
        /// </summary>
        private Action clearNewHint;

        protected override void Awake()
        {
            base.Awake();
            alchemyController = new AlchemyController(nullImage);
            emptyController = new EmptyController();
            stringTableController = new StringTableController();
            // At a 1440-pixel-high screen the ratio is 1.333, giving maxHeight 1200 and minHeight
            // about 213.3.
            screenRatio = Screen.height / 1080f;
            maxHeight = 900f * screenRatio;
            minHeight = 160f * screenRatio;
        }

        protected override void Start()
        {
            base.Start();
            // State 1 is the tab strip, 2 the recipe list and 3 the material list; the same
            // numbers register each block's selectable below.
            wgTabs.EnterBlock += () => EnterState(1);
            wgList.EnterBlock += () => EnterState(2);
            wgMaterialList.EnterBlock += () => EnterState(3);

            SetInput(1, wgTabs.InputSelectable);
            SetInput(2, wgList.InputSelectable);
            SetInput(3, wgMaterialList.InputSelectable);

            // The tab widget drives list building and cell clicks through these callbacks, so they
            // must be set before the first tab is selected.
            wgTabs.tabClick = CreateItems;
            wgTabs.cellClick = CellClick;
            wgTabs.subTabClick = OnListCountChanged;
            wgTabs.needScroll = NeedScroll;
            wgTabs.getStringTable = stringTableController.GetValue;
            wgTabs.haveNewLearnedItem = alchemyController.HasNewItem;
            wgTabs.isCellNewLearned = alchemyController.IsItemNewLearned;

            // The controller reports material availability back to the material panel and toggles
            // whether that panel can be navigated.
            alchemyController.showConfirmButton += wgMaterialList.ShowConfirmButton;
            alchemyController.setMaterialListSelectable += SetMaterialListSelectable;

            wgMaterialList.getStringTable += stringTableController.GetValue;
            wgMaterialList.setMaterialData += alchemyController.SetMaterial;
            wgMaterialList.setForgeMaterialData += alchemyController.SetForgeMaterial;
            wgMaterialList.startMaking += StartMaking;
            wgMaterialList.showTip += ShowTip;
            // Confirm stays usable again only after the completion tip finishes.
            wgTip.onComplete += () => wgMaterialList.UnlockConfirmButton(true);

            wgMaterialList.SetButtonEvent();
            // Both panels stay hidden until a recipe cell is clicked.
            wgMaterialList.SetActive(false);
            wgItemDetails.SetActive(false);
            wgTip.SetTipActive(false);

            if (isUICook)
            {
                alchemyController.LoadData(false, false, true, false);
                wgTabs.IsUICook = true;
                Game.FSM.SendEvent("UIOPEN");
                Game.Input.Push(this);
            }
            else
            {
                alchemyController.LoadData(true, true, true, forgeActive);
                wgTabs.IsUICook = false;
                wgTabs.IsForgeActive = forgeActive;
            }

            // Input starts on the tab strip.
            EnterState(1);
        }

        protected override void OnDestroy()
        {
            // Runs before base.OnDestroy so the hint-clearing callback fires while the form still
            // exists.
            clearNewHint?.Invoke();
            if (isUICook)
            {
                Game.Input.Pop(this);
                Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
                isUICook = false;
            }
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (isUICook)
            {
                // In cook mode Cancel closes the form, which leads to OnDestroy popping input and
                // sending FINISHED.
                if (e.Key == Key.Cancel)
                {
                    Close();
                }
                else
                {
                    base.OnKeyDown(e);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void ShowNewTabs()
        {
        }

        private void CreateItems(int tabIndex)
        {
            var normalFormulas = new List<AlchemyFormulaItem>();
            var forgeFormulas = new List<ForgeItem>();
            var buttonString = string.Empty;
            // Tabs 0 to 2 load alchemy recipes by type and tab 3 loads forge blueprints. Any other
            // index leaves both lists empty and keeps the previous background and sound.
            switch (tabIndex)
            {
                case 0:
                    normalFormulas = alchemyController.GetFormulas(AlchemyType.Drug);
                    BackgroundImage.overrideSprite = BackgroundSprites[0];
                    buttonString = stringTableController.GetValue("UIAlchemyButtonDrug");
                    sound = new SoundEffect("DrugFinish");
                    break;

                case 1:
                    normalFormulas = alchemyController.GetFormulas(AlchemyType.Poison);
                    BackgroundImage.overrideSprite = BackgroundSprites[0];
                    buttonString = stringTableController.GetValue("UIAlchemyButtonPoison");
                    sound = new SoundEffect("PoisonFinish");
                    break;

                case 2:
                    normalFormulas = alchemyController.GetFormulas(AlchemyType.Cook);
                    BackgroundImage.overrideSprite = BackgroundSprites[1];
                    buttonString = stringTableController.GetValue("UIAlchemyButtonCook1");
                    sound = new SoundEffect("CookFinish");
                    break;

                case 3:
                    forgeFormulas = alchemyController.GetForges();
                    BackgroundImage.overrideSprite = BackgroundSprites[2];
                    buttonString = stringTableController.GetValue("UIAlchemyButtonForge1");
                    sound = new SoundEffect("ForgegFinish");
                    break;

                default:
                    break;
            }
            // An empty recipe list is made non-selectable so navigation cannot move into it.
            if (tabIndex != 3)
            {
                foreach (var item in normalFormulas)
                {
                    var name = alchemyController.GetItemName(item.ItemId);
                    var enough = alchemyController.IsMaterialEnough(item);
                    wgTabs.CreateItems(item.ItemId, name, item.Type, enough);
                }
                if (normalFormulas.Count <= 0)
                {
                    SetFormulaListSelectable(false);
                }
                else
                {
                    SetFormulaListSelectable(true);
                }
            }
            else
            {
                // Forge tabs add one sub-tab per forge type before the items, and the list stays
                // selectable even with no blueprints.
                foreach (var item in alchemyController.GetForgeType())
                {
                    var formName = alchemyController.GetForgeTypeName(item);
                    wgTabs.CreateSubTabs(formName, item);
                }
                foreach (var item in forgeFormulas)
                {
                    var name = alchemyController.GetForgeItemName(item.BaseEquipId);
                    var enough = alchemyController.IsMaterialEnough(item);
                    wgTabs.CreateItems(item.BaseEquipId, name, item.Type, enough);
                }
                SetFormulaListSelectable(true);
            }

            wgMaterialList.SetButtonText(buttonString);
            wgMaterialList.SetActive(false);
            wgItemDetails.SetActive(false);

            // A y of 1 puts the view at the top of the list.
            scrollRect.normalizedPosition = new Vector2(0, 1);

            // Recounted after the new cells exist, so scrollValue matches the list just built.
            OnListCountChanged();
        }

        private void CellClick(WgAlchemyListCell cell)
        {
            // Drug, poison and cook cells share this path; any other type is handled as a forge
            // blueprint.
            if (cell.ItemType == AlchemyType.Drug || cell.ItemType == AlchemyType.Poison || cell.ItemType == AlchemyType.Cook)
            {
                wgMaterialList.SetActive(true);
                wgMaterialList.ResetData();

                var itemId = cell.ItemID;
                var itemName = cell.ItemName;
                var material = alchemyController.GetMaterials(itemId, cell.ItemType);
                wgMaterialList.SetData(itemId, itemName, material);

                wgItemDetails.SetActive(true);
                wgItemDetails.ResetData();

                var itemImage = alchemyController.GetItemImage(itemId);
                var description = alchemyController.GetItemDescription(itemId);

                wgItemDetails.SetData(itemName, description, itemImage);

                var effectTitle = string.Empty;
                // Drug and cook items share one effect heading and poison uses another.
                switch (cell.ItemType)
                {
                    case AlchemyType.Drug:
                    case AlchemyType.Cook:
                        effectTitle = stringTableController.GetValue("UIAlchemyEffectTitle1");
                        break;

                    case AlchemyType.Poison:
                        effectTitle = stringTableController.GetValue("UIAlchemyEffectTitle2");
                        break;
                }

                var effect = alchemyController.GetItemEffect(itemId);
                var buff = alchemyController.GetItemBuff(itemId);

                // Shows the "no effect" row only when there are no effect entries and no buff text
                // at all.
                if (effect.Count <= 0 && buff.IsNullOrEmpty())
                {
                    var noEffectText = stringTableController.GetValue("UIAlchemyNoEffect");
                    wgItemDetails.SetNullCell(noEffectText);
                }
                else
                {
                    wgItemDetails.SetEffectData(effectTitle, effect, false);
                    wgItemDetails.SetBuffData(effectTitle, buff);
                }
            }
            else
            {
                ForgeCellClick(cell);
            }
        }

        /// <summary>
        /// Fills the same panels as CellClick but takes materials by forge type and uses the forge
        /// heading and button text. It passes true to SetEffectData and false to
        /// UnlockConfirmButton, where the alchemy path does not.
        /// </summary>
        private void ForgeCellClick(WgAlchemyListCell cell)
        {
            wgMaterialList.SetActive(true);
            wgMaterialList.ResetData();

            var itemId = cell.ItemID;
            var itemName = cell.ItemName;
            var material = alchemyController.GetForgeMaterials(itemId, cell.ForgeType);
            wgMaterialList.SetData(itemId, itemName, material);

            wgItemDetails.SetActive(true);
            wgItemDetails.ResetData();

            var itemImage = alchemyController.GetItemImage(itemId);
            var description = alchemyController.GetForgeItemDescription(itemId);

            wgItemDetails.SetData(itemName, description, itemImage);

            var effectTitle = stringTableController.GetValue("UIAlchemyEffectTitle3");

            var effect = alchemyController.GetItemEffect(itemId);

            wgItemDetails.SetEffectData(effectTitle, effect, true);

            wgMaterialList.UnlockConfirmButton(false);

            var forgeButtonText = stringTableController.GetValue("UIAlchemyButtonForge3");
            wgMaterialList.SetButtonText(forgeButtonText);
        }

        /// <summary>
        /// Keeps the selected cell visible under keyboard or pad input by nudging the list one
        /// scrollValue step. The y of the given position is compared against the Awake thresholds,
        /// and mouse input is left to the scroll view itself.
        /// </summary>
        private void NeedScroll(Vector3 position)
        {
            if (Game.Input.CurrentInput.InputType == InputType.Mouse)
            {
                return;
            }
            if (position.y >= maxHeight)
            {
                scrollRect.verticalNormalizedPosition += scrollValue;
            }
            if (position.y <= minHeight)
            {
                scrollRect.verticalNormalizedPosition -= scrollValue;
            }
            // Clamped because repeated steps at either end would push the position outside 0 to 1.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
        }

        /// <summary>
        /// Counts both recipe cells and forge sub-tabs as list entries. Below 8 entries it returns
        /// early and leaves scrollValue as before.
        /// </summary>
        private void OnListCountChanged()
        {
            listCount = 0;

            var totalCells = wgList.GetContent.GetComponentsInChildren<WgAlchemyListCell>();
            var cellCount = totalCells.Length;
            listCount += cellCount;
            var totalTabs = wgList.GetContent.GetComponentsInChildren<WgAlchemySubTab>();
            var tabCount = totalTabs.Length;
            listCount += tabCount;

            if (listCount < 8)
            {
                return;
            }
            // With 12 entries the step is 1 / (12 - 8) = 0.25, so four steps scroll from top to
            // bottom.
            scrollValue = 1f / (listCount - 8);
        }

        private void SetFormulaListSelectable(bool enabled)
        {
            wgList.InputSelectable.enabled = enabled;
            wgList.Navigation.enabled = enabled;
        }

        private void SetMaterialListSelectable(bool enabled)
        {
            wgMaterialList.InputSelectable.enabled = enabled;
            wgMaterialList.Navigation.enabled = enabled;
        }

        private void ResetCurrentSelectable()
        {
            EnterState(2);
        }

        /// <summary>
        /// Plays the crafting effect, then applies the craft in the tween's OnComplete.
        /// emptyController is pushed and emptyBlock shown first, so no input reaches the form until
        /// the callback pops them. Materials and the product only change after the animation ends.
        /// </summary>
        private void StartMaking(string itemId, List<WgMaterialCell> materialList)
        {
            // Captured before the tween so the achievement is recorded for the tab that was active
            // when crafting began.
            var tabIndex = wgTabs.CurrentTabIndex;
            Sprite sprite = null;
            sprite = EffectSprites[0];
            EffectImage.overrideSprite = sprite;
            EffectImage.gameObject.SetActive(true);

            Game.Input.Push(emptyController);
            emptyBlock.SetActive(true);

            if (sound != null)
            {
                sound.PlayOnce();
            }

            Sequence sequence = DOTween.Sequence();
            // The callback resets scale to 1 before the next run. Because the fade leaves alpha at
            // 0, adding 0.5 to every channel brings alpha back to 0.5.
            sequence.SetAutoKill().OnComplete(() =>
            {
                EffectImage.gameObject.SetActive(false);
                EffectImage.transform.localScale = new Vector3(1f, 1f, 1f);
                EffectImage.color = EffectImage.color + new Color(1f, 1f, 1f, 0.5f);

                // Each material is removed from the inventory by its needed count and its cell
                // count drops by the same amount. If another craft is no longer possible, the
                // confirm button hides and the current recipe cell is redrawn in its not-enough
                // state.
                foreach (var item in materialList)
                {
                    alchemyController.RemoveItem(item.ItemId, item.NeedCount);
                    item.ItemCount -= item.NeedCount;
                    item.UpdateView();

                    if (item.ItemCount < item.NeedCount)
                    {
                        item.SetEffect(false);
                        wgMaterialList.ShowConfirmButton(false);
                        wgTabs.CurrentCell.IsMaterialEnough = false;
                        wgTabs.CurrentCell.SetState(true);
                    }
                }

                alchemyController.AddItem(itemId, 1);
                // The achievement is set with the tab index captured at the start.
                alchemyController.SetAchievement(tabIndex, itemId);

                var itemName = stringTableController.GetValue("UIAlchemyTip1") + alchemyController.GetItemName(itemId);
                ShowTip(itemName);

                Game.Input.Pop(emptyController);
                emptyBlock.SetActive(false);
            });

            // Fades the effect image to transparent over the same duration as the scale tween.
            var alphaTweener = DOTween.ToAlpha(() => EffectImage.color, c => EffectImage.color = c, 0, EffectAnimatingTime);

            // The tweened value runs from the current x scale to 1.3, but the applied scale is
            // curve.Evaluate of that value. Starting from scale 1, the curve is sampled over 1 to
            // 1.3.
            var scaleInTweener = DOTween.To(() => EffectImage.transform.localScale.x, t => EffectImage.transform.localScale = Vector3.one * curve.Evaluate(t), 1.3f, EffectAnimatingTime);

            // Join makes the fade run at the same time as the scale tween rather than after it.
            sequence.Append(scaleInTweener).Join(alphaTweener);
            sequence.Play();
        }

        /// <summary>
        /// The tip shows for EffectAnimatingTime; its onComplete, wired in Start, unlocks the
        /// confirm button.
        /// </summary>
        private void ShowTip(string text)
        {
            wgTip.SetText(text);
            wgTip.ShowTip(EffectAnimatingTime);
        }

        /// <summary>
        /// The callback is only stored here and runs from OnDestroy.
        /// </summary>
        public void OnViewExit(Action callback)
        {
            clearNewHint = callback;
        }
    }
}
