/*
 * Drives the cooking screen. The controller supplies recipes that WgCookListTab turns into cells,
 * and clicking a cell fills WgCookMaterialsList and WgCookDetails for that dish. Start sends
 * UIOPEN to the state machine and pushes this form onto input; OnDestroy pops it and sends
 * FINISHED, so the two must stay paired. Focus moves between the recipe list and the material list
 * through EnterState, and the material list stays unselectable until a dish is chosen. Non-mouse
 * selection near the top or bottom edge scrolls the recipe list by a step sized to its length.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using BehaviourMachine;

using Fenratro.Controller;

namespace Fenratro.UI {
    /// <summary>
    /// 料理室UI
    /// </summary>
    public class UICook : UIForm {
        [DisplayName("烹飪Tab"), SerializeField]
        WgCookListTab wgListTab = null;
        [DisplayName("配方列表ScrollRect"), SerializeField]
        ScrollRect scrollRect = null;
        [DisplayName("材料列表"), SerializeField]
        WgCookMaterialsList wgMaterialList = null;
        [DisplayName("說明視窗"), SerializeField]
        WgCookDetails wgDishDetails = null;
        [SerializeField, DisplayName("物品預設圖片")]
        Sprite nullImage = null;

        /// <summary>
        /// scrollValue is the normalized scroll step per move, and maxHeight and minHeight are the
        /// y limits that trigger a scroll.
        /// </summary>
        int listCount;
        float scrollValue;
        float maxHeight;
        float minHeight;
        float screenRatio;

        CookController cookController;

        protected override void Awake() {
            base.Awake();
            cookController = new CookController(nullImage);
            // Limits are scaled from a 1080-pixel-tall reference. On a 720-pixel screen the ratio
            // is 0.667, which gives limits of 600 and 80.
            screenRatio = UnityEngine.Screen.height / 1080f;
            maxHeight = 900f * screenRatio;
            minHeight = 120f * screenRatio;
        }
        protected override void Start() {
            Game.FSM.SendEvent("UIOPEN");
            Game.Input.Push(this);

            base.Start();
            wgListTab.EnterBlock += () => { EnterState(FocaseStats.List); };
            wgMaterialList.EnterBlock += () => { EnterState(FocaseStats.Materials); };

            SetInput(FocaseStats.List, wgListTab.InputSelectable);
            SetInput(FocaseStats.Materials, wgMaterialList.InputSelectable);

            // Everything LoadData may raise through createItem or showConfirmButton is wired
            // before it runs.
            cookController.createItem += wgListTab.CreateItems;
            cookController.showConfirmButton += wgMaterialList.ShowConfirmButton;
            cookController.setMaterialListSelectable = SetMaterialListSelectable;
            wgListTab.onClick += OnListCountChanged;
            wgListTab.onCellClick += CellClick;
            wgListTab.onCellSelect += NeedScroll;
            wgMaterialList.setMaterialData += cookController.SetMaterial;
            wgMaterialList.addItem += cookController.AddItem;
            wgMaterialList.removeItem += cookController.RemoveItem;
            wgMaterialList.returnCurrentSelectable += ResetCurrentSelectable;
            wgMaterialList.SetButtonEvent();
            cookController.LoadData();
            wgMaterialList.SetActive(false);
            wgDishDetails.SetActive(false);
            SetMaterialListSelectable(false);
            EnterState(FocaseStats.List);
            // Runs once after loading so scrollValue matches the cells just created.
            OnListCountChanged();
        }

        protected override void OnDestroy() {
            Game.Input.Pop(this);
            Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e) {
            // Cancel closes the screen; every other key goes to the base form.
            if (e.Key == Key.Cancel) {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// 點擊料理格子
        /// </summary>
        void CellClick(WgCookListCell cell) {
            // The material list is reset before new data goes in, because SetData appends cells
            // rather than replacing them.
            wgMaterialList.SetActive(true);
            wgMaterialList.ResetData();

            string id = cell.ItemId;

            Sprite img = cookController.GetItemImage(id);
            string name = cell.ItemName;
            Dictionary<string, int> matList = cookController.GetMaterials(id);

            wgMaterialList.SetData(img, id, name, matList);

            wgDishDetails.SetActive(true);
            wgDishDetails.ResetData();
            string description = cookController.GetItemDescription(id);
            wgDishDetails.SetText(description);
        }

        /// <summary>
        /// 製作列表Scroll
        /// </summary>
        void NeedScroll(Vector3 position) {
            // With mouse input the view is left alone; only other input types scroll on selection.
            if (Game.Input.CurrentInput.InputType == InputType.Mouse) {
                return;
            }

            // A selected cell at or above maxHeight moves the view up one step, and one at or
            // below minHeight moves it down. The result is clamped to the 0..1 range of
            // verticalNormalizedPosition, where 1 is the top.
            if (position.y >= maxHeight)
                scrollRect.verticalNormalizedPosition += scrollValue;
            if (position.y <= minHeight)
                scrollRect.verticalNormalizedPosition -= scrollValue;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
        }
        /// <summary>
        /// 製作欄位改變計算
        /// </summary>
        void OnListCountChanged() {
            //{ tab個數 } + { cells個數 }
            listCount = 0;

            // Without the inactive flag only visible cells are counted, so collapsing the tab
            // drops them from the total.
            int childrenCount = wgListTab.GetComponentsInChildren<WgCookListCell>().Length;

            listCount += childrenCount + 1;
            // Up to 18 rows need no step, and scrollValue keeps its previous value. With 23 cells,
            // listCount is 24 and each step is 1/6.
            if (listCount <= 18) {
                return;
            }

            scrollValue = 1f / (listCount - 18);
        }
        /// <summary>
        /// 操作禁用
        /// </summary>
        void SetMaterialListSelectable(bool enabled) {
            // Both the selectable and the navigation component are toggled together, so the block
            // can neither take input nor be reached by navigation.
            wgMaterialList.InputSelectable.enabled = enabled;
            wgMaterialList.Navigation.enabled = enabled;
        }
        /// <summary>
        /// 返回
        /// </summary>
        void ResetCurrentSelectable() {
            // Returns focus to the recipe list; the material list calls this when an ingredient
            // runs short.
            EnterState(FocaseStats.List);
        }

    }
}
