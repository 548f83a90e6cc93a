/*
 * Runs the decompose screen. Show builds a DecomposeInventoryController over the player's
 * inventory and routes its events to the tip widget, the WgDecompose cost panel and the cell list.
 * It also maps two input states to the inventory block and the button block. A decompose click
 * goes to the controller, whose result event opens an overlay listing what was produced. Close
 * unhooks the events and drops the controller.
 */
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class UIDecompose : UIForm
	{
		[SerializeField] private WgInventory wgInventory;
		[SerializeField] private WgDecompose wgDecompose;
		[SerializeField] private WgInventoryTip wgTip;
		[SerializeField] private Transform inventoryCellParent;

		StringTableController stringTable;
		DecomposeInventoryController controller;

		/// <summary>
		/// Input states: Show registers Inventory and Button with SetInput, and each is entered
		/// when the matching widget fires EnterBlock.
		/// </summary>
		private enum State
		{
			None,
			Inventory,
			Button
		}

		protected override void Awake()
		{
			base.Awake();
			stringTable = new StringTableController();
		}

		public override void Show()
		{
			base.Show();

			// The controller must exist before InitailizeWidgetEvents runs, because that method
			// binds the button click to one of the controller's methods.
			InitializeController();
			InitailizeWidgetEvents();

			controller.AddView(wgInventory);

			wgInventory.EnterBlock += () => { EnterState((int)State.Inventory); };
			wgDecompose.EnterBlock += () => { EnterState((int)State.Button); };

			SetInput((int)State.Inventory, wgInventory.InputSelectable);
			SetInput((int)State.Button, wgDecompose.InputSelectable);
			// Input focus starts on the inventory list.
			EnterState((int)State.Inventory);

			controller.IniMoney();

            wgDecompose.SetUITText(stringTable["UIDecompose0"],
                                    stringTable["UIRepair1"],
                                    stringTable["UIRepair2"],
                                    stringTable["UIDecompose3"]);
        }

		public override void Close()
		{
			// Widget events are removed first because RemoveWidgetEvents reads controller, which
			// RemoveController then sets to null.
			RemoveWidgetEvents();
			RemoveController();
			base.Close();
		}

		void InitializeController()
		{
			controller = new DecomposeInventoryController(
				Game.PlayData.PlayerInventory
			);
			controller.ShowTip += wgTip.ShowTip;
			controller.RefreshCells += RefreshCells;
			controller.UpdateTotalCost += wgDecompose.UpdateTotalCost;
			controller.UpdateHaveMoney += wgDecompose.UpdateHaveMoney;
			controller.UpdateDecomposeCostColor += wgDecompose.SetTotalCostTextColor;
			controller.ShowDecomposeSelectedButton += wgDecompose.ShowDecomposeSelectedButton;
			controller.ShowDecomposeResult += ShowResult;

			controller.AddView(wgInventory);
			controller.DoOrder();
		}

		void RemoveController()
		{
			if (controller != null)
			{
				// Every handler attached in InitializeController is detached here, so the
				// discarded controller holds no delegates to these widgets.
				controller.ShowTip -= wgTip.ShowTip;
				controller.RefreshCells -= RefreshCells;
				controller.UpdateTotalCost -= wgDecompose.UpdateTotalCost;
                controller.UpdateHaveMoney -= wgDecompose.UpdateHaveMoney;
                controller.UpdateDecomposeCostColor -= wgDecompose.SetTotalCostTextColor;
                controller.ShowDecomposeSelectedButton -= wgDecompose.ShowDecomposeSelectedButton;
				controller.ShowDecomposeResult -= ShowResult;

				controller.RemoveView(wgInventory);
				controller = null;
			}
		}

		//Initailize EventListener
		private void InitailizeWidgetEvents()
		{
			wgDecompose.OnDecomposeClick += controller.DecomposeSeletedItems;
		}

		private void RemoveWidgetEvents()
		{
			wgDecompose.OnDecomposeClick -= controller.DecomposeSeletedItems;
		}


		/// <summary>
		/// Opens a UIOverlay holding a WgDecomposeResult widget that lists each produced
		/// InventoryEx with its count. Confirming reloads the money display through IniMoney and
		/// closes the overlay.
		/// </summary>
		private void ShowResult(Dictionary<InventoryEx, int> dic)
		{
			var decomposeOverlay = Game.UI.Open<UIOverlay>();
			var obj = Game.Resource.Load<WgDecomposeResult>("UI/Widget/Decompose/WgDecomposeResult.prefab");
			var widget = decomposeOverlay.CreateWidget(obj);
			widget.onClose += () =>
			{
				controller.IniMoney();
				decomposeOverlay.Close();
			};

			string resultTitle = stringTable["UIDecomposeResult"];

			// The title goes first and the dictionary second, which is the order
			// WgDecomposeResult.UpdtaeView reads them in.
			widget.UpdtaeView(resultTitle, dic);

			var block = widget.GetComponent<UIBlock>();
			// The overlay's input is limited to the result widget's selectable.
			decomposeOverlay.Init(new List<UIInputSelectable>
					{
						block.InputSelectable,
					});
		}

		/// <summary>
		/// Blanks the cells past the item count. With 10 cells and 7 items, cells 7 to 9 get null
		/// and hide their icon, while the first itemsCount cells are left as they are.
		/// </summary>
		void RefreshCells(int itemsCount)
		{
			var cells = inventoryCellParent.GetComponentsInChildren<WgDecomposeInventoryCell>();
			for (int i = itemsCount; i < cells.Length; i++)
			{
				cells[i].SetCellView(null);
			}
		}

	}
}
