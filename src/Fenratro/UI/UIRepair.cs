/*
 * Repair screen that ties a RepairInventoryController, built over the player's inventory, to three
 * serialized widgets: the inventory list, the repair panel and the tip box. Show creates the
 * controller and routes its events into the widget update methods. It also sends the panel's two
 * button clicks back to the controller, sets up focus between the inventory and button groups,
 * loads money and fills labels from the string table. Close undoes these hookups, removing widget
 * events before the controller is dropped.
 */
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    public class UIRepair : UIForm
    {
        [SerializeField]
        WgInventory wgInventory;

        [SerializeField]
        WgRepair wgRepair;

        [SerializeField]
        WgInventoryTip wgTip;

        /// <summary>
        /// Focus groups, passed as ints to SetInput and EnterState; None is never passed to either
        /// in this class.
        /// </summary>
        enum State
        {
            None,
            Inventory,
            Button,
        }
        StringTableController stringTable;
        RepairInventoryController repairInventoryController;

        protected override void Awake()
        {
            base.Awake();
            stringTable = new StringTableController();
        }
        public override void Show()
        {
            base.Show();

            // The controller must exist before InitailizeWidgetEvents, which builds delegates from
            // its methods; with a null controller that call would throw.
            InitializeController();
            InitailizeWidgetEvents();

            //註冊事件
            repairInventoryController.AddView(wgInventory);
            //註冊獲得焦點事件
            wgInventory.EnterBlock += () => EnterState((int)State.Inventory);
            wgRepair.EnterBlock += () => EnterState((int)State.Button);
            //按鈕控制器分組
            SetInput((int)State.Inventory, wgInventory.InputSelectable);
            SetInput((int)State.Button, wgRepair.InputSelectable);

            //初始化焦點狀態
            EnterState((int)State.Inventory);
            repairInventoryController.IniMoney();

            // Keys UIRepair0 to UIRepair4 map in order to the total title, the held-money title,
            // the money unit shared by both rows, the repair-selected label and the repair-all
            // label.
            wgRepair.SetUITText(
                stringTable["UIRepair0"],
                stringTable["UIRepair1"],
                stringTable["UIRepair2"],
                stringTable["UIRepair3"],
                stringTable["UIRepair4"]);
        }

        public override void Close()
        {
            // Widget events are removed first because RemoveWidgetEvents reads
            // repairInventoryController, which RemoveController sets to null.
            RemoveWidgetEvents();
            RemoveController();
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void InitializeController()
        {
            // Each Show creates a new controller over Game.PlayData.PlayerInventory, so no
            // controller object carries over from an earlier opening.
            repairInventoryController = new RepairInventoryController(Game.PlayData.PlayerInventory);
            //註冊事件
            repairInventoryController.ShowTip += wgTip.ShowTip;
            repairInventoryController.UpdateTotalCost += wgRepair.UpdateTotalCost;
            repairInventoryController.UpdateHaveMoney += wgRepair.UpdateHaveMoney;
            repairInventoryController.UpdateRepairCostColor += wgRepair.SetTotalCostTextColor;
            repairInventoryController.ShowRepairSelectedButton += wgRepair.ShowRepairSelectedButton;
            //初始化字典
            repairInventoryController.AddView(wgInventory);
            repairInventoryController.DoOrder();
        }

        private void RemoveController()
        {
            if (repairInventoryController != null)
            {
                // 撤消註冊
                repairInventoryController.ShowTip -= wgTip.ShowTip;
                repairInventoryController.UpdateTotalCost -= wgRepair.UpdateTotalCost;
                repairInventoryController.UpdateHaveMoney -= wgRepair.UpdateHaveMoney;
                repairInventoryController.UpdateRepairCostColor -= wgRepair.SetTotalCostTextColor;
                repairInventoryController.ShowRepairSelectedButton -= wgRepair.ShowRepairSelectedButton;
                // Equipment items and the inventory view are cleared before the reference is
                // dropped, so the next Show starts from a fresh controller.
                repairInventoryController.RemoveEquipItems();
                repairInventoryController.RemoveView(wgInventory);
                repairInventoryController = null;
            }
        }

        private void InitailizeWidgetEvents()
        {
            wgRepair.OnRepairSelectedClick += repairInventoryController.RepairSeletedItems;
            wgRepair.OnRepairAllClick += repairInventoryController.RepairAllItems;
        }
        private void RemoveWidgetEvents()
        {
            wgRepair.OnRepairSelectedClick -= repairInventoryController.RepairSeletedItems;
            wgRepair.OnRepairAllClick -= repairInventoryController.RepairAllItems;
        }
    }
}
