/*
 * Team screen that links teammate tabs, inventory tabs, the inventory list, a character overview
 * and an item tip. Awake builds an inventory controller and a teammates controller with empty view
 * lists and connects controller events to the widgets. Show adds the widget listeners, registers
 * the views, binds four input areas and enters the Teammates state. Close runs the inventory
 * close, removes listeners and views, then calls the callback given to OnViewExit. OpenOverlay
 * builds an equipment-choice overlay that removes its own handlers when it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Fenratro.Controller;
using Fenratro.GameInput;
using Fenratro.Data;
using Fenratro.Utility;
using System.Linq;
using System;

namespace Fenratro.UI
{
	public class UITeam : UIForm, ITeammateView, INewHintView
	{
		/// <summary>
		/// The values 1 to 4 match the indices Show passes to SetInput for the teammate tabs,
		/// inventory tabs, inventory and overview, so the order must stay aligned.
		/// </summary>
		private enum State
		{
			None,
			Teammmates,
			InventoryTypes,
			Inventory,
			CharacterOverview,
		}

		[SerializeField]
		private WgTeammateTabs teammareTabs;
		[SerializeField]
		private WgInventoryTabs inventoryTabs;
		[SerializeField]
		private WgInventory inventory;
		[SerializeField]
		private WgCharacterOverview overview;
		[SerializeField]
		private WgInventoryTip tip;

		private PlayerInventoryController inventoryController;
		private TeammatesController teammateTabController;

		private GameObject dragImage;

		private Action onClose;
		private int idx = 0;//初始和武學展示的人次一樣
		protected override void Awake()
		{
			base.Awake();
			InitializationController();
		}

		protected override void Start()
		{
			base.Start();
			// Confirms the tab at idx, which is 0 unless SetTeammateIndex was called before Start.
			teammareTabs.ConfrimDown(idx);

			//更新人物节点上的新状态
			ShowHintOnCharacter();
		}

		private void InitializationController()
		{
			// Both controllers start without views; the widgets are attached in Show and detached
			// in RemoveListeners.
			inventoryController = new PlayerInventoryController(
				Game.PlayData.PlayerInventory,
				new IView<Inventory>[]
				{
				});
			inventoryController.OpenOverlay += OpenOverlay;
			inventoryController.SetNewIconState += inventoryTabs.SetNewIconState;
			inventoryController.SetTabName += inventoryTabs.SetTypeName;
			inventoryController.ShowTip += tip.ShowTip;
			inventoryController.HideTip += tip.Hide;
			inventoryController.CreateDragImaeg += CreateDragImaeg;
			inventoryController.DragImaeg += DragImaeg;

			teammateTabController = new TeammatesController(
				Game.Teammates,
				new IView<ITeammate>[]
				{

				});

			//Controller的挪動導致先改變InventoryController的Character才會去影響顯示
			//因爲InventoryController和InventoryController發生改變的時機不一樣 TeammatesController是更早發生的 所以在這裏註冊其他View
			teammateTabController.OnCharacterChange += inventoryController.OnCharacterChange;
			teammateTabController.OnCharacterChange += overview.SetData;
		}

		private void EnterTeammates() => EnterState((int)State.Teammmates);
		private void EnterInventoryTypes() => EnterState((int)State.InventoryTypes);
		private void EnterInventory() => EnterState((int)State.Inventory);
		private void EnterOverview() => EnterState((int)State.CharacterOverview);

		/// <summary>
		/// Each Show adds these handlers and Close removes them, so the two calls must stay paired
		/// or handlers would fire twice.
		/// </summary>
		private void AddListeners()
		{
			//切換分頁
			teammareTabs.EnterBlock += EnterTeammates;
			inventoryTabs.EnterBlock += EnterInventoryTypes;
			inventory.EnterBlock += EnterInventory;
			overview.EnterBlock += EnterOverview;
			overview.OnEquipmentSelect += tip.ShowTip;
			overview.OnEquipmentDeselect += tip.Hide;
			overview.OnEquipmentCancel += inventoryController.UseItem;
			inventoryTabs.ConfrimDownEvent += inventoryController.OnTabChanged;
		}

		public override void Show()
		{
			AddListeners();
			base.Show();
			teammateTabController.AddView(teammareTabs);
			inventoryController.AddView(inventory);
			SetInput(1, teammareTabs.InputSelectable);
			SetInput(2, inventoryTabs.InputSelectable);
			SetInput(3, inventory.InputSelectable);
			SetInput(4, overview.InputSelectable);

			// The screen always opens with the teammate tabs active.
			EnterState((int)State.Teammmates);
		}

		/// <summary>
		/// Removes both the controller wiring made in Awake and the widget wiring from
		/// AddListeners; the teammates controller's OnClose runs before its tab view is detached.
		/// </summary>
		private void RemoveListeners()
		{
			if (inventoryController != null)
			{
				inventoryController.OpenOverlay -= OpenOverlay;
				inventoryController.SetNewIconState -= inventoryTabs.SetNewIconState;
				inventoryController.SetTabName -= inventoryTabs.SetTypeName;
				inventoryController.ShowTip -= tip.ShowTip;
				inventoryController.HideTip -= tip.Hide;
				inventoryController.CreateDragImaeg -= CreateDragImaeg;
				inventoryController.DragImaeg -= DragImaeg;
				inventoryController.RemoveView(inventory);
			}

			if (teammateTabController != null)
			{
				teammateTabController.OnCharacterChange -= inventoryController.OnCharacterChange;
				teammateTabController.OnCharacterChange -= overview.SetData;

				teammateTabController.OnClose();
				teammateTabController.RemoveView(teammareTabs);
			}
			teammareTabs.EnterBlock -= EnterTeammates;
			inventoryTabs.EnterBlock -= EnterInventoryTypes;
			inventory.EnterBlock -= EnterInventory;
			overview.EnterBlock -= EnterOverview;
			overview.OnEquipmentSelect -= tip.ShowTip;
			overview.OnEquipmentDeselect -= tip.Hide;
			overview.OnEquipmentCancel -= inventoryController.UseItem;
			inventoryTabs.ConfrimDownEvent -= inventoryController.OnTabChanged;
		}

		public override void Close()
		{
			// The inventory controller closes while its handlers are still attached, and the exit
			// callback runs before the base form closes.
			inventoryController.OnClose();
			RemoveListeners();
			onClose?.Invoke();
			base.Close();
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			//除了介面顯示的快捷鍵 介面上沒有顯示的快捷鍵
			if (e.Key == Key.Y)
			{
				inventoryController.DoOrder();
				return;
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// types and items are parallel arrays, items[j] belonging to types[j]. Each slot widget in
		/// the prefab is hidden unless its equipType appears in types; for types [A, B] with items
		/// [x, null], slot A shows x and slot B is shown empty.
		/// </summary>
		public void OpenOverlay(EquipType[] types, InventoryEx[] items)
		{
			UIOverlay overlay = Game.UI.Open<UIOverlay>();
			UIBlock prefab = Game.Resource.Load<UIBlock>("UI/Widget/Team/WgEquips.prefab");
			UIBlock block = overlay.CreateWidget<UIBlock>(prefab);
			var lsEquips = block.GetComponentsInChildren<WgEquip>().ToList();
			
			WgCompare prefab2 = Game.Resource.Load<WgCompare>("UI/Widget/Team/WgCompare.prefab");
			WgCompare compare = overlay.CreateWidget<WgCompare>(prefab2);

			//当前界面显示比较信息
			inventoryController.HideCompare += compare.Hide;
			inventoryController.ShowCompare += compare.ShowCompare;

			//比较窗口关闭的时候记得降低注册事件
			overlay.OnClose += () => 
			{
				inventoryController.HideCompare -= compare.Hide;
				inventoryController.ShowCompare -= compare.ShowCompare;
				//補上取消裝備行爲
				inventoryController.CancelItem();
			};

			for (int i = 0; i < lsEquips.Count; i++)
			{
				lsEquips[i].gameObject.SetActive(false);
				for (int j = 0; j < types.Length; j++)
				{
					EquipType type = types[j];
					if (lsEquips[i].equipType == type)
					{
						lsEquips[i].gameObject.SetActive(true);
						WgEquip equip = lsEquips[i];
						RectTransform rect = equip.transform as RectTransform;
						InventoryEx itemEx = items[j];
						if(itemEx != null)
						{
							equip.SetEquip(itemEx);
						}

						// rect, itemEx and type are per-iteration locals, so each listener keeps
						// its own slot's values.
						equip.SelectEvent.AddListener(() => inventoryController.CompareEquip(rect, itemEx));
						equip.Confrim.DownEvent.AddListener(() => inventoryController.UseItem(type));
						equip.DeselectEvent.AddListener(() => compare.Hide());
						// One close handler is added per shown slot; whichever runs first destroys
						// the drag image, and the others find it null.
						overlay.OnClose += () => 
						{
							if (dragImage != null)
							{
								Destroy(dragImage);
								dragImage = null;
							}
							equip.SelectEvent.RemoveAllListeners();
							equip.Confrim.DownEvent.RemoveAllListeners();
							equip.DeselectEvent.RemoveAllListeners();
						};
					}
				}
			}
			
			// Input navigation in the overlay is limited to the equipment block.
			overlay.Init(new List<UIInputSelectable>() { block.InputSelectable });
		}

		private void EndDrag(List<WgEquip> wgEquip)
		{
			// Sends a Confrim key press to whichever of the given slots is currently selected in
			// the EventSystem.
			for (int i = 0; i < wgEquip.Count; i++)
			{
				if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == wgEquip[i].gameObject)
				{
					wgEquip[i].OnKeyDown(new KeyEventData(UnityEngine.EventSystems.EventSystem.current)
					{
						Key = Key.Confrim
					});
				}
			}
		}

		private void CreateDragImaeg(Sprite sprite)
		{
			// A 116×116 image under the UI canvas that ignores raycasts, so it does not block
			// pointer events under the cursor; it is placed at the mouse at once.
			dragImage = new GameObject();
			var image = dragImage.AddComponentIfNotExist<Image>();
			image.sprite = sprite;
			image.raycastTarget = false;

			dragImage.transform.SetParent(Game.UI.Canvas.transform,false);
			dragImage.GetComponent<RectTransform>().sizeDelta = new Vector2(116, 116);
			DragImaeg();
		}

		private void DragImaeg()
		{
			// Moves the image to the mouse position and does nothing when there is no image.
			if (dragImage == null) { return; }
			dragImage.transform.position = Input.mousePosition;
		}

		/// <summary>
		/// 当前可操作界面中基于active编号的武学
		/// </summary>
		/// <param name="idx"></param>
		public void SetTeammateIndex(int idx)
		{
			this.idx = idx;
		}

		public int GetTeammateIndex()
		{
			// Returns the controller's current tab index, not the idx field set above.
			return teammateTabController.TeammateTagIndex;
		}

		public void OnSkillPointChanged(Action<int> action)
		{
			// Replaces any earlier handler instead of adding to it.
			teammateTabController.OnSkillPointChanged = action;
		}

		public void OnTalentPointChanged(Action<int> action)
		{
			teammateTabController.OnTalentPointChanged = action;
		}

		/// <summary>
		/// 展示人物节点的新状态
		/// </summary>
		public void ShowHintOnCharacter()
		{
			// Each teammate key with its new-point value is passed to the tab widget to show or
			// clear its hint.
			foreach(var pair in teammateTabController.GetNewPointOfTeammates())
			{
				teammareTabs.ShowCharacterNewPointHint(pair.Key, pair.Value);
			}
		}

		public void OnViewExit(Action callback)
		{
			onClose = callback;
		}
	}
}
