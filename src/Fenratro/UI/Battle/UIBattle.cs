/*
 * Runs the battle screen's on-screen interface. Assigning Controller wraps a BattleController in a
 * UIBattleController, whose events drive the widgets: unit queue, action point bar, skill shortcut
 * bar, inventory, equipment and messages. Buttons and widgets report player choices back out
 * through the public events, which stay silent while IsAI is true. A private State value records
 * which panel owns input. In State.None, Update and OnMove drive a clamped cursor that feeds a
 * MouseInteractiveState. Awake must build the helper controllers before Controller is set, and
 * Show and Close bracket one use of the screen by pushing and popping this form on the
 * InputManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.FSM.Battle;
using Fenratro.GameInput;
using Fenratro.Events;
using Fenratro.Utility;

using Ninject;
using Fenratro.UI.Skill;
using Fenratro.Flow;
using com.ootii.Input;

namespace Fenratro.UI.Battle
{
	public class UIBattle : UIForm
	{
		public const float BarValueChangeDuration = 0.2f;

		public const float CurrentUnitArrowDownDistance = 5f;

		public const float CurrentUnitOffsetY = 10f;

		public static Color EnemyColor = new Color32(255, 0, 0, 255);

		public static Color AllyColor = new Color32(0, 55, 255, 255);

		public static Color ThirdPartyColor = new Color32(255, 210, 10, 255);

		public static Color PlayerColor = new Color32(6, 255, 0, 255);

		#region 自定義事件

		/// <summary>
		/// Property injection through Ninject's [Inject]. The private getters mean only this class
		/// reads the services. They must be set before Controller is assigned, because the setter
		/// calls eventRouter straight away.
		/// </summary>
		[Inject]
		public IEventRouter eventRouter { private get; set; }

		[Inject]
		public UIManager uiManager { private get; set; }

		[Inject]
		public InputManager inputManager { private get; set; }

		[Inject]
		public IDataProvider data { private get; set; }

		/// <summary>
		/// Outward player-action events. Each raising handler below returns early while IsAI is
		/// true, so subscribers only hear human input.
		/// </summary>
		public event Action<ISkillNode> PrepareSkillUse;

		public event Action PrepareMove;

		public event Action ForceFinish;

		public event Action Rest;

		public event Action Waiting;

		public event Action ItemSelection;

		public event Action SkillShortcut;

		public event Action InvSkill_Close;

		public event Action Overlay;

		public event Action<InventoryEx> UseItem;

		/// <summary>
		/// Read only through IsAI. With no subscriber the turn counts as AI, and with several
		/// subscribers C# returns only the last handler's result.
		/// </summary>
		public event Func<bool> UseAI;

		/// <summary>
		/// Raised with a unit's position while the player browses the queue or unit information
		/// without a mouse. The AI case is skipped.
		/// </summary>
		public event Action<Vector3> UpadteBattlePosition;

		#endregion

		#region 面板

		[SerializeField]
		private UIBlock panelCenter;

		#region 下方面板

		[Header("Current Unit")]
		[SerializeField]
		private WgUnitProfile wgUnitProfile;

		[SerializeField]
		private WgActionPointBar wgActionPointBar;

		[SerializeField]
		private WgSkillShortcutBar wgSkillShortcutBar;

		[SerializeField]
		private UIBlock wgMessage;

		[SerializeField]
		private WgSkillTreeTip wgSkillTip;

		[SerializeField]
		private WgUnitQueue wgUnitQueue;

		[SerializeField]
		[DisplayName("等待按鈕")]
		private WgButton wgWaitingButton;

		[SerializeField]
		[DisplayName("開技能按鈕")]
		private WgButton wgChangeSkillButton;

		[SerializeField]
		[DisplayName("道具按鈕")]
		private WgButton wgOpenInventoryButton;

		[SerializeField]
		[DisplayName("休息按鈕")]
		private WgButton wgRestButton;

		[SerializeField]
		[DisplayName("結束按鈕")]
		private WgButton wgFinishButton;

		[SerializeField]
		[DisplayName("按鈕TIP")]
		private WgButtonTip wgButtonTip;

		[SerializeField, Space]
		private GameObject wgTurn;

		[SerializeField]
		private WgUnitHP wgUnitHP;

		[SerializeField]
		private GameObject wgUnitMenu;

		[SerializeField]
		private WgUnitInformation wgUnitInformation;

		[SerializeField]
		private WgBillboardPanel wgBillboardPanel;

		[SerializeField]
		private WgBattleSkill wgOperativeSkill;

		[SerializeField]
		private WgImageButton currentCounterAttack;

		[SerializeField]
		private WgImageButton currentNeigon;

		#region Tweening

		/// <summary>
		/// Used as the duration in seconds of every panel tween in PlayAnimation, so a larger value
		/// makes the motion slower, not faster.
		/// </summary>
		[SerializeField, Header("Animation")]
		private float tweenSpeed = 1;

		/// <summary>
		/// Awake resets this to Vector2.one, so PlayAnimation offsets are scaled by 1 unless
		/// something else changes it.
		/// </summary>
		private Vector2 screenSize = Vector2.one;

		#endregion

		/// <summary>
		/// Distance added per OnMove call in State.None. A direction of (1, 0) moves the cursor 40
		/// units right.
		/// </summary>
		private float cursorSpeed = 40f;

		#region Cursor

		[SerializeField, Header("MouseCursor")]
		private GameObject mouseCursor;

		/// <summary>
		/// Toggled by LeftAnalogPress or AutoRun in OnKeyUp, and applied to every unit's HP widget
		/// at that moment.
		/// </summary>
		[HideInInspector]
		public bool wgUnitHpOpen = true;

		/// <summary>
		/// This form's own RectTransform, taken in Awake. TriggerEdge uses it as the bounds that
		/// clamp the cursor; it is not the cursor's rect.
		/// </summary>
		private RectTransform cursorRect;

		#endregion

		#endregion

		#region 物品欄

		[SerializeField, Header("Inventory")]
		private RectTransform panelInventory;

		[SerializeField]
		private WgBattleInventory wgInventory;

		[SerializeField]
		private WgInventoryTip wgInventoryTip;

		#endregion

		#region 技能

		[SerializeField, Header("Learned Skill")]
		private RectTransform panelLearnedSkill;

		[SerializeField]
		private WgBattleSkill wgActiveSkill;

		[SerializeField]
		private UIBlock PanelInvSkillClose;
		#endregion

		#region 頂部面板

		[SerializeField, Header("訊息"), Space]
		private UILoopVerticalScrollRect wgMessageScroll;

		[SerializeField]
		private Text textTurn;

		[SerializeField]
		private UnityEngine.UI.Button buttonMove;

		[SerializeField]
		private UnityEngine.UI.Button buttonForceQuit;
		#endregion

		#region 四邊

		[SerializeField]
		private Transform panelUpper;

		[SerializeField]
		private Transform panelBottom;

		[SerializeField]
		private Transform panelRight;

		[SerializeField]
		private Transform panelLeft;
		#endregion

		#endregion

		#region 控制器
		
		/// <summary>
		/// Chooses between the hardware mouse and the virtual cursor in Update, hides the cursor
		/// object, and blocks the JoystickEnterState transitions when true.
		/// </summary>
		private bool isMouse = false;

		/// <summary>
		/// Last flags given to DoAnimaion.
		/// </summary>
		private bool inventoryOpen = false;

		private bool skillOpen = false;

		private UIBattleController uiController;

		private BattleInventoryController inventoryController;

		private WgActiveSkillController activeSkillController;

		/// <summary>
		/// Pushed and popped by InputEmpty. The same instance is used for both calls, so Pop
		/// removes exactly what Push added.
		/// </summary>
		private EmptyController emptyController;

		/// <summary>
		/// Taken from the camera controller with an "as" cast, so it is null when the source is
		/// another type. Every use checks it first.
		/// </summary>
		private UnityInputSource inputSource;
		#endregion
		#region 戰鬥資料

		private BattleController controller;

		/// <summary>
		/// Set by Enter. It receives cursor positions and key downs only while the form is in
		/// State.None.
		/// </summary>
		private MouseInteractiveState controllable;

		public com.ootii.Cameras.CameraController cameraController;

		public BattleController Controller
		{
			get { return controller; }
			set
			{
				// Re-assigning undoes the old wiring before the new one is made. ControllerDtor
				// returns at once when no UIBattleController exists yet.
				if (controller != null)
				{
					ControllerDtor();
					controller.PrintUnitMessage -= OnBillboardMessage;
					controller.UpdateCanUseSkill -= UpdateAfterMoveCanUse;
				}
				// value must not be null, since the next line subscribes to its events.
				controller = value;
				controller.PrintUnitMessage += OnBillboardMessage;
				controller.UpdateCanUseSkill += UpdateAfterMoveCanUse;
				// One new UIBattleController per assigned BattleController. It is registered as a
				// BattleMessageArgs listener, and ControllerDtor later removes this same instance.
				uiController = new UIBattleController(controller);

				eventRouter.AddListener<BattleMessageArgs>(uiController);

				// 這是系統 Public
				uiController.UpdateUnit += OnUnitChange;
				uiController.UnitRemove += OnUnitRemove;
				uiController.UnitAdd += OnUnitAdd;

				uiController.SkillNodeClicked += OnPrepareUseSkill;
				uiController.UpdateSkillCell += UpdateSkillCell;

				uiController.UpdateCurrent += UpdateCurrent;
				uiController.UpdateAp += UpdateAP;
				uiController.UpdateTurn += UpdateTurn;
				uiController.UpdateEquip += UpdateEquip;
				uiController.UpdateWeight += UpdateWeight;
				uiController.FinishAp += OnRestClick;

				uiController.PreviewUsePoint += OnPreviewUsePoint;
				uiController.UpdateMessage += UpdateBattleMessage;
				uiController.ShowBillboardPanel += OnBillboardMessage;
				uiController.CurrentButtonAction += CurrentCounterShow;
				uiController.OpenSkill += OpenLearnSkill;
				uiController.UpdateInvTab += UpdateInvtab;
				uiController.ShowDialogAction += ShowDialogAction;
				// 這是使用介面直接提供的方法
				if (wgMessageScroll)
				{
					wgMessageScroll.OnUpdateCell += uiController.UpdateMessageCell;
				}

				if (wgUnitQueue)
				{
					uiController.ChangeQueueIndex += wgUnitQueue.ChangeIndex;
				}


				#region Inventory Controller

				// inventoryController is created in Awake, so this setter must not run before
				// Awake.
				inventoryController.UseNormalItem += ItemUse;
				inventoryController.UseItemCondition += uiController.UseItemCondition;
				inventoryController.UseDrug += ItemUse;
				inventoryController.UseEquip += OnUseEquip;

				if (wgInventory)
				{
					wgInventory.TabConfrimDownEvent += uiController.OnTableChange;
				}

				#endregion

				#region 介面註冊 Button event

				if (wgUnitProfile)
				{
					wgUnitProfile.Controller = uiController;
				}

				#region 按鈕按鍵操作

				// All five buttons are wired only inside this check. Without a tip widget, none of
				// them gets confirm, select or deselect handlers.
				if (wgButtonTip)
				{
					uiController.ShowButtonTip += wgButtonTip.ShowTip;

					wgWaitingButton.Confrim.DownEvent.AddListener(OnWaitingClick);
					wgWaitingButton.SelectEvent.AddListener(
						() => uiController.OnWaitingSelect(wgWaitingButton.GetComponent<RectTransform>()));
					wgWaitingButton.DeselectEvent.AddListener(wgButtonTip.Hide);

					wgChangeSkillButton.Confrim.DownEvent.AddListener(OnSkillClick);
					wgChangeSkillButton.SelectEvent.AddListener(
						() => uiController.OnChangeSkillSelect(wgChangeSkillButton.GetComponent<RectTransform>()));
					wgChangeSkillButton.DeselectEvent.AddListener(wgButtonTip.Hide);

					wgOpenInventoryButton.Confrim.DownEvent.AddListener(OnItemUse);
					wgOpenInventoryButton.SelectEvent.AddListener(
						() => uiController.OnOpenInventorySelect(wgOpenInventoryButton.GetComponent<RectTransform>()));
					wgOpenInventoryButton.DeselectEvent.AddListener(wgButtonTip.Hide);

					wgRestButton.Confrim.DownEvent.AddListener(OnRestClick);
					wgRestButton.SelectEvent.AddListener(() => uiController.OnRestSelect(wgRestButton.GetComponent<RectTransform>()));
					wgRestButton.DeselectEvent.AddListener(wgButtonTip.Hide);

					// The escape rule is read once per assignment. When escape is not allowed, the
					// finish button is hidden rather than wired.
					if (controller.Config.CanEscape)
					{
						wgFinishButton.Confrim.DownEvent.AddListener(uiController.OnFinishDraw);
						wgFinishButton.SelectEvent.AddListener(
							() => uiController.OnFinishSelect(wgFinishButton.GetComponent<RectTransform>()));
						wgFinishButton.DeselectEvent.AddListener(wgButtonTip.Hide);
					}
					else
					{
						wgFinishButton.gameObject.SetActive(false);
					}
				}

				#endregion

				#endregion
			}
		}

		private void ShowDialogAction(string title, string message)
		{
			uiManager.ShowDialog(title, message, null, true);
		}

		private void ItemUse(InventoryEx item)
		{
			UseItem?.Invoke(item);
		}

		/// <summary>
		/// Reverses the setter: it removes the router listener and the event subscriptions, then
		/// sets uiController to null, so a second call does nothing.
		/// </summary>
		private void ControllerDtor()
		{
			if (uiController == null)
			{
				return;
			}
			eventRouter.RemoveListener<BattleMessageArgs>(uiController);

			uiController.UnitAdd -= OnUnitAdd;
			uiController.UpdateUnit -= OnUnitChange;
			uiController.UnitRemove -= OnUnitRemove;
			uiController.FinishAp -= OnRestClick;

			uiController.UpdateTurn -= UpdateTurn;
			uiController.UpdateAp -= UpdateAP;
			uiController.UpdateMessage -= UpdateBattleMessage;

			uiController.PreviewUsePoint -= OnPreviewUsePoint;
			uiController.UpdateSkillCell -= UpdateSkillCell;
			uiController.SkillNodeClicked -= OnPrepareUseSkill;
			uiController.UpdateCurrent -= UpdateCurrent;
			uiController.UpdateEquip -= UpdateEquip;
			uiController.CurrentButtonAction -= CurrentCounterShow;
			uiController.OpenSkill -= OpenLearnSkill;
			uiController.UpdateInvTab -= UpdateInvtab;
			uiController.ShowDialogAction -= ShowDialogAction;
			if (wgUnitQueue)
			{
				uiController.ChangeQueueIndex -= wgUnitQueue.ChangeIndex;
			}

			#region Inventory Controller

			inventoryController.UseNormalItem -= ItemUse;
			inventoryController.UseDrug -= ItemUse;
			inventoryController.UseEquip -= OnUseEquip;
			inventoryController.UseItemCondition -= uiController.UseItemCondition;
			if (wgInventory)
			{
				wgInventory.TabConfrimDownEvent -= uiController.OnTableChange;
			}

			#endregion
			
			uiController.UpdateWeight -= UpdateWeight;

			if (wgMessageScroll)
			{
				wgMessageScroll.OnUpdateCell -= uiController.UpdateMessageCell;
			}

			uiController.ShowBillboardPanel -= OnBillboardMessage;

			#region 按鈕按鍵操作

			if (wgButtonTip)
			{
				uiController.ShowButtonTip -= wgButtonTip.ShowTip;
				// RemoveAllListeners clears these button events completely. This includes
				// wgFinishButton even when it was hidden, and any listener added by other code.
				foreach (var button in new[] { wgWaitingButton, wgChangeSkillButton, wgOpenInventoryButton, wgRestButton, wgFinishButton })
				{
					button.Confrim.DownEvent.RemoveAllListeners();
					button.SelectEvent.RemoveAllListeners();
					button.DeselectEvent.RemoveAllListeners();
				}
			}

			#endregion

			uiController = null;
		}

		#endregion

		/// <summary>
		/// The Vector3 to Vector2 conversion drops z on read, and writing sets z to 0.
		/// </summary>
		public Vector2 CursorPos { get { return mouseCursor.transform.position; } set { mouseCursor.transform.position = value; } }

		// player or AI
		private bool IsAI
		{
			// AI unless a UseAI handler reports a human player.
			get
			{
				if (UseAI == null)
				{
					return true;
				}
				return UseAI();
			}
		}
		/// <summary>
		/// Builds the helper controllers that Show and the Controller setter use. The skill
		/// controller starts with a null argument and gets its unit later through ChangeModel.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			emptyController = new EmptyController();
			inventoryController = new BattleInventoryController();
			activeSkillController = new WgActiveSkillController(null);

			screenSize = Vector2.one;

			cursorRect = GetComponent<RectTransform>();

			if (buttonForceQuit)
			{
				// The force-quit button shows only when GameConfig.OpenDebugTools is set.
				buttonForceQuit.gameObject.SetActive(GameConfig.OpenDebugTools);
			}

		}


		/// <summary>
		/// Calls must pair: true pushes emptyController onto the input stack, and false pops that
		/// same instance.
		/// </summary>
		public void InputEmpty(bool input)
		{
			if (input)
			{
				inputManager.Push(emptyController);
			}
			else
			{
				inputManager.Pop(emptyController);
			}
		}

		#region public 函式

		/// <summary>
		/// Clones the template wgUnitHP under the billboard panel. Returns null when there is no
		/// template.
		/// </summary>
		public WgUnitHP CreateWgUnitHP()
		{
			if (wgUnitHP == null)
			{
				return null;
			}
			var wgUnitHp = wgUnitHP.Instantiate();
			wgUnitHp.transform.SetParent(wgBillboardPanel.transform);
			return wgUnitHp;
		}

		#region Control 更新相關

		public void Enter(MouseInteractiveState state)
		{
			controllable = state;
		}

		/// <summary>
		/// Runs only with a controllable in State.None. In mouse mode the hardware position is
		/// used, otherwise the virtual cursor's position; either one is clamped by TriggerEdge and
		/// written back, so the hidden cursor still follows the mouse.
		/// </summary>
		private void Update()
		{
			if (controllable == null || NowState != (int)State.None)
			{
				return;
			}
			Vector2 pos = isMouse ? (Vector2)Input.mousePosition : CursorPos;
			bool onEdge = TriggerEdge(ref pos);
			CursorPos = pos;
			controllable.UpdatePoint(pos, onEdge);
		}

		/// <summary>
		/// Camera trigger handling runs in every state, but the controllable sees keys only in
		/// State.None. Base handling always runs last.
		/// </summary>
		public override void OnKeyDown(InputEventArgs e)
		{
			CameraControl(e);
			if (controllable != null && NowState == (int)State.None)
			{
				controllable.OnKeyDown(e);
			}
			base.OnKeyDown(e);
		}

		public void ResetCursorPos(Vector2 pos)
		{
			if (mouseCursor)
			{
				mouseCursor.transform.position = pos;
			}
		}
		

		#endregion

		/// <summary>
		/// Pushes this form onto the input stack; Close pops it. The handlers added here are added
		/// again on every Show.
		/// </summary>
		public override void Show()
		{
			base.Show();
			inputManager.Push(this);

			inputSource = Game.CameraController.InputSource as UnityInputSource;
			isMouse = inputManager.CurrentInput.InputType == InputType.Mouse;

			if (wgSkillShortcutBar)
			{
				wgSkillShortcutBar.ForEach(bar =>
				{
					if (wgSkillTip)
					{
						bar.DeselectEvent.AddListener(wgSkillTip.Hide);
					}
					bar.Cancel.UpEvent.AddListener(ExitUnitQueue);
				});

				// Each widget's EnterBlock moves the form into its own State and shows
				// panelCenter. panelCenter's own EnterBlock returns to State.None and hides it
				// again.
				wgSkillShortcutBar.EnterBlock += () =>
				{
					EnterState(State.SkillShortcut);
					panelCenter.gameObject.SetActive(true);
				};
			}


			if (wgInventoryTip)
			{
				inventoryController.ShowTip += wgInventoryTip.ShowTip;
				inventoryController.HideTip += wgInventoryTip.Hide;

				// A second ShowTip/HideTip pair turns item-use preview on or off through
				// uiController. These lambdas use uiController, so tip events assume Controller
				// was assigned.
				inventoryController.ShowTip += (r, item) =>
				{
					if (item != null)
					{
						uiController.OnPreUseItem(true);
					}
				};
				inventoryController.HideTip += () =>
				{
					uiController.OnPreUseItem(false);
				};
			}

			if (wgInventory)
			{
				wgInventory.EquipDeslsectEvent += wgInventoryTip.Hide;
				inventoryController.AddView(wgInventory);
				wgInventory.wgWeight.Text_1 = data.GetString("UITeamWeightLabel");
				wgInventory.EnterBlock += () =>
				{
					EnterState(State.Inventory);
					panelCenter.gameObject.SetActive(true);
				};
			}

			if (wgActiveSkill)
			{

				if (wgSkillTip)
				{
					activeSkillController.OnSelectEvent += wgSkillTip.ShowTip;
					activeSkillController.OnDeselectEvent += wgSkillTip.Hide;
				}

				activeSkillController.OnClicked += OpenLearned;

				activeSkillController.AddView(wgActiveSkill);

				wgActiveSkill.EnterBlock += () =>
				{
					EnterState(State.LearnedSkill);
					panelCenter.gameObject.SetActive(true);
				};
			}

			if (panelCenter)
			{
				panelCenter.EnterBlock += () =>
				{
					EnterState(State.None);
					panelCenter.gameObject.SetActive(false);
				};
				// State.None takes panelCenter's selectables as its input set.
				this.SetInput(State.None, panelCenter.InputSelectable);
			}

			if (wgUnitQueue && wgUnitInformation)
			{
				wgUnitQueue.OnClickEvent += SetUnitInfo;
				wgUnitQueue.OnCancelEvent += ExitUnitQueue;

				wgUnitQueue.EnterBlock += () =>
				{
					EnterState(State.UnitQueue);
					panelCenter.gameObject.SetActive(true);
				};
				this.SetInput(State.UnitQueue, wgUnitQueue.InputSelectable);

				wgUnitInformation.EnterBlock += () =>
				{
					EnterState(State.Information);
					panelCenter.gameObject.SetActive(true);
				};
				this.SetInput(State.Information, wgUnitInformation.InputSelectable);
				// 離開時應該出現在隊伍隊列
				wgUnitInformation.ExitAction += ExitUnitInfo;
			}

			if (wgMessage)
			{
				wgMessage.EnterBlock += () =>
				{
					EnterState(State.Message);
					panelCenter.gameObject.SetActive(true);
				};
				this.SetInput(State.Message, wgMessage.InputSelectable);
			}

			if (currentNeigon && wgUnitProfile)
			{
				// Confirming the operative-skill button asks uiController to open that skill list,
				// which reaches OpenLearnSkill through the OpenSkill event.
				UnityEngine.Events.UnityAction unitNeigon = () =>
				{
					uiController.OpenOperativeSkill();
				};

				currentNeigon.Confrim.DownEvent.AddListener(unitNeigon);
				currentNeigon.DeselectEvent.AddListener(wgSkillTip.Hide);

				// 角色訊息
				wgUnitProfile.EnterBlock += () =>
				{
					EnterState(State.UnitProfile);
					panelCenter.gameObject.SetActive(true);
				};
				this.SetInput(State.UnitProfile, wgUnitProfile.InputSelectable);

				if (currentCounterAttack)
				{
					// 絕技內容
					UnityEngine.Events.UnityAction counterAttack = () =>
					{
						uiController.OpenCounterSkill();
					};

					currentCounterAttack.Confrim.UpEvent.AddListener(counterAttack);
					currentCounterAttack.DeselectEvent.AddListener(wgSkillTip.Hide);

				}

			}

			// 先使用default input
			this.SetInput(State.SkillShortcut, wgSkillShortcutBar.InputSelectable);
			this.SetInput(State.Inventory, wgInventory.InputSelectable);
			this.SetInput(State.LearnedSkill, wgActiveSkill.InputSelectable);
		}

		/// <summary>
		/// Pops input first, then tears down the controller wiring, then unhooks the widgets.
		/// base.Close runs last.
		/// </summary>
		public override void Close()
		{
			inputManager.Pop(this);

			ControllerDtor();

			#region Inventory UI Controller

			inventoryController.OnClose();

			#endregion

			#region 角色面板 / 招式列表

			if (currentNeigon && wgUnitProfile)
			{
				currentNeigon.Confrim.DownEvent.RemoveAllListeners();
				currentNeigon.DeselectEvent.RemoveAllListeners();
				wgUnitProfile.EnterBlock -= () =>
				{
					EnterState(State.LearnedSkill);
					panelCenter.gameObject.SetActive(true);
				};
				if (currentCounterAttack)
				{
					currentCounterAttack.Confrim.UpEvent.RemoveAllListeners();
					currentCounterAttack.DeselectEvent.RemoveAllListeners();

				}
			}

			if (wgSkillShortcutBar)
			{
				wgSkillShortcutBar.ForEach(bar =>
				{
					bar.DeselectEvent.RemoveAllListeners();
				});
				wgSkillShortcutBar.EnterBlock -= () =>
				{
					EnterState(State.SkillShortcut);
					panelCenter.gameObject.SetActive(true);
				};
			}
			

			if (wgInventory)
			{
				wgInventory.EquipDeslsectEvent -= wgInventoryTip.Hide;
				inventoryController.RemoveView(wgInventory);
				wgInventory.EnterBlock -= () =>
				{
					EnterState(State.Inventory);
					panelCenter.gameObject.SetActive(true);
				};
			}

			if (wgActiveSkill)
			{
				activeSkillController.OnSelectEvent -= wgSkillTip.ShowTip;
				activeSkillController.OnClicked -= OpenLearned;

				activeSkillController.OnDeselectEvent -= wgSkillTip.Hide;
				activeSkillController.RemoveView(wgActiveSkill);

				wgActiveSkill.EnterBlock -= () =>
				{
					EnterState(State.LearnedSkill);
					panelCenter.gameObject.SetActive(true);
				};
			}

			if (panelCenter)
			{
				panelCenter.EnterBlock -= () =>
				{
					EnterState(State.None);
					panelCenter.gameObject.SetActive(false);
				};
			}
			if (wgUnitProfile)
			{
				wgUnitQueue.EnterBlock -= () =>
				{
					EnterState(State.UnitQueue);
					panelCenter.gameObject.SetActive(true);
				};
			}
			#endregion

			#region Tips

			if (wgInventoryTip)
			{
				inventoryController.ShowTip -= wgInventoryTip.ShowTip;
				inventoryController.HideTip -= wgInventoryTip.Hide;

				inventoryController.ShowTip -= (r, item) =>
				{
					if (item != null)
					{
						uiController.OnPreUseItem(true);
					}
				};
				inventoryController.HideTip -= () =>
				{
					uiController.OnPreUseItem(false);
				};
			}
			#endregion
			if (wgUnitQueue && wgUnitInformation)
			{
				wgUnitQueue.OnClickEvent -= SetUnitInfo;
				wgUnitQueue.OnCancelEvent -= ExitUnitQueue;
				wgUnitInformation.ExitAction -= ExitUnitInfo;
			}
			base.Close();
		}

		/// <summary>
		/// Acts as a confirm on slot idx, running whatever UpdateSkillCell bound, but only when
		/// that slot is interactable. idx must be a valid slot index.
		/// </summary>
		public void SkillOnClick(int idx, int preIndex = -1)
		{
			if (wgSkillShortcutBar[idx].Interactable)
			{
				wgSkillShortcutBar[idx].Confrim.DownEvent?.Invoke();
			}
		}

		/// <summary>
		/// Enables or disables all five option buttons together.
		/// </summary>
		public void OptionInteractable(bool interactable)
		{
			wgChangeSkillButton.Interactable = interactable;
			wgOpenInventoryButton.Interactable = interactable;
			wgWaitingButton.Interactable = interactable;
			wgRestButton.Interactable = interactable;
			wgFinishButton.Interactable = interactable;
		}

		#endregion

		#region Button event

		/// <summary>
		/// Releasing LT or RT sets the camera value from CameraControl back to 0. LB and RB
		/// releases are not passed to base.
		/// </summary>
		public override void OnKeyUp(InputEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LT:
				case Key.RT:
					if (inputSource)
					{
						inputSource.LTRTValue = 0f;
					}
					break;
				case Key.LeftAnalogPress:
				case Key.AutoRun:
					wgUnitHpOpen = !wgUnitHpOpen;
					// Shows or hides the HP widget of every unit in controller.Unit, which assumes
					// each one has a WgUnitHP.
					controller.Unit.ForEach(u => u.WgUnitHP.gameObject.SetActive(wgUnitHpOpen));
					break;
			}

			if (e.Key == Key.LB || e.Key == Key.RB)
			{
				return;
			}

			base.OnKeyUp(e);
		}

		/// <summary>
		/// The virtual cursor is visible only when the mouse is not in control.
		/// </summary>
		public override void OnMouseControl(bool isControl)
		{
			isMouse = isControl;
			mouseCursor.SetActive(!isMouse);
		}

		/// <summary>
		/// Base navigation always runs. The cursor moves only in State.None, by direction times
		/// cursorSpeed.
		/// </summary>
		public override void OnMove(Vector2 diretion)
		{
			base.OnMove(diretion);
			if (NowState == (int)State.None)
			{
				CursorPos += diretion * cursorSpeed;
			}
		}

		/// <summary>
		/// Ignores mouse-type events. LT sets the camera value to 0.1 and RT sets it to -0.1, and
		/// the value stays until OnKeyUp sets it to 0. Other keys leave it unchanged.
		/// </summary>
		private void CameraControl(InputEventArgs e)
		{
			if (inputSource && e.Type != InputType.Mouse)
			{
				float value = 0f;
				switch (e.Key)
				{
					case Key.LT:
						value = .1f;
						break;
					case Key.RT:
						value = -.1f;
						break;
				}
				if (value != 0)
				{
					inputSource.LTRTValue = value;
				}
			}
		}

		/// <summary>
		/// In State.None the right stick drives the camera input source; in any other state it goes
		/// to base navigation.
		/// </summary>
		public override void OnRightStickMove(Vector2 direction)
		{
			if (NowState == (int)State.None && inputSource != null)
			{
				inputSource.RightJoyStickMove = direction;
			}
			else
			{
				base.OnRightStickMove(direction);
			}
		}

		#endregion


		/// <summary>
		/// Moves the four edge panels by their own size, relative to where they are now. With
		/// reverse true they move inward: the upper panel moves down by its height, the bottom
		/// panel up, the right panel left and the left panel right. False moves them outward. For
		/// example, an upper panel 100 high goes up 100 when reverse is false. Two calls with the
		/// same flag move twice as far.
		/// </summary>
		public Tween PlayAnimation(bool reverse = true)
		{
			Sequence seq = DOTween.Sequence();

			// 1F上方
			float h = panelUpper.GetComponent<RectTransform>().sizeDelta.y;
			Vector3 pos = panelUpper.transform.localPosition;
			pos.y -= (reverse ? h : -h) * screenSize.y;
			seq.Join(panelUpper.transform.DOLocalMove(pos, tweenSpeed));

			// 2F下方
			float h2 = panelBottom.GetComponent<RectTransform>().sizeDelta.y;
			pos = panelBottom.transform.localPosition;
			pos.y += (reverse ? h2 : -h2) * screenSize.y;
			seq.Join(panelBottom.transform.DOLocalMove(pos, tweenSpeed));

			// 3F右方
			float w = panelRight.GetComponent<RectTransform>().sizeDelta.x;
			pos = panelRight.transform.localPosition;
			pos.x += (reverse ? -w : w) * screenSize.x;
			seq.Join(panelRight.transform.DOLocalMove(pos, tweenSpeed));

			// 4F左方
			float w2 = panelLeft.GetComponent<RectTransform>().sizeDelta.x;
			pos = panelLeft.transform.localPosition;
			pos.x += (reverse ? w2 : -w2) * screenSize.x;
			seq.Join(panelLeft.transform.DOLocalMove(pos, tweenSpeed));

			return seq;
		}

		#region 鈕事件

		[Fenratro.Utility.Button("finish")]
		public void OnForceFinish()
		{
			ForceFinish?.Invoke();
		}

		public void OnPreviewUsePoint(int point)
		{
			wgActionPointBar.PreviewUsePoint(point);
		}

		public void OnCancelPreview()
		{
			wgActionPointBar.CancelPreview();
		}

		/// <summary>
		/// Toggles the message log's GameObject; does nothing when no log is assigned.
		/// </summary>
		public void OnTriggerBattleMemo()
		{
			if (wgMessageScroll != null)
			{
				if (wgMessageScroll.IsActive())
				{
					wgMessageScroll.gameObject.SetActive(false);
				}
				else
				{
					wgMessageScroll.gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Like the other player-action handlers, it does nothing during an AI turn.
		/// </summary>
		public void OnSkillClick()
		{
			if (IsAI) return;

			SkillShortcut?.Invoke();
		}

		public void OnItemUse()
		{
			if (IsAI) return;

			ItemSelection?.Invoke();
		}

		public void OnPrepareUseSkill(SkillNodeItem skill)
		{
			if (IsAI) return;

			PrepareSkillUse?.Invoke(skill);
		}

		public void OnRestClick()
		{
			if (IsAI) return;

			Rest?.Invoke();
		}

		public void OnWaitingClick()
		{
			if (IsAI) return;

			Waiting?.Invoke();
		}

		/// <summary>
		/// Enters the unit-profile state only without a mouse.
		/// </summary>
		public void EnterTalent()
		{
			JoystickEnterState(State.UnitProfile);
		}

		public void OnInvSkillClose()
		{
			if (IsAI) return;

			InvSkill_Close?.Invoke();
		}

		/// <summary>
		/// Every call adds another OnCancelPreview listener to each slot, so calls should pair with
		/// RemoveSkillDeslectEvent.
		/// </summary>
		public void AddSkillDeslectEvent()
		{
			if (wgSkillShortcutBar)
			{
				wgSkillShortcutBar.ForEach((b) => b.DeselectEvent.AddListener(OnCancelPreview));
			}
		}

		public void RemoveSkillDeslectEvent()
		{
			if (wgSkillShortcutBar)
			{
				wgSkillShortcutBar.ForEach((b) => b.DeselectEvent.RemoveListener(OnCancelPreview));
			}
		}

		/// <summary>
		/// When both flags are true, the skill callback wins because it is assigned second. Both
		/// drawer tweens receive the same callback, so a non-null callback runs once for each
		/// finished tween.
		/// </summary>
		public void DoAnimaion(bool inventoryOpen, bool skillOpen)
		{
			if (wgInventoryTip) wgInventoryTip.Hide();

			Action callback = null;

			if (inventoryOpen)
			{
				callback = () => EnterState(State.Inventory);
			}

			if (skillOpen)
			{
				callback = () => EnterState(State.LearnedSkill);
			}

			this.inventoryOpen = inventoryOpen;
			this.skillOpen = skillOpen;
			DoDrawerAnimaion(panelInventory, callback, inventoryOpen);
			DoDrawerAnimaion(panelLearnedSkill, callback, skillOpen);
		}

		/// <summary>
		/// 開啟或關閉底部面板
		/// </summary>
		/// <param name="active"></param>
		public void PanelButtomActive(bool active)
		{
			// 隱藏部分元件
			void wgHide(UIWidget wg)
			{
				if (wg.gameObject.activeSelf)
				{
					wg.Hide();
				}
			};
			wgHide(wgInventoryTip);
			wgHide(wgSkillTip);
			wgHide(wgButtonTip);

			panelBottom.gameObject.SetActive(active);

			// Clicked窗格
			if (active)
			{
				this.wgUnitProfile.Show();
			}
			else
			{
				this.wgUnitProfile.Hide();
			}
		}

		/// <summary>
		/// async void, so callers cannot await it or catch its exceptions. The info widget is
		/// filled after the first await 0. In mouse mode it stops there; otherwise it raises the
		/// position event for a player and, after a second await 0, enters the Information state.
		/// </summary>
		public async void SetUnitInfo(BattleUnit unit)
		{
			await 0;
			wgUnitInformation.SetUnit(unit);
			if (isMouse)
			{
				return;
			}
			if (!IsAI) UpadteBattlePosition?.Invoke(unit.Position);
			await 0;
			EnterState((int)State.Information);
		}

		/// <summary>
		/// Without a mouse, closing the information panel returns to the unit queue and points the
		/// player back at the current unit.
		/// </summary>
		private void ExitUnitInfo()
		{
			wgUnitInformation.Hide();
			if (!isMouse)
			{
				JoystickEnterState(State.UnitQueue);
				if (!IsAI) UpadteBattlePosition?.Invoke(this.Controller.Current.Position);
			}
		}
		private void ExitUnitQueue()
		{
			JoystickEnterState(State.None);

		}
		private void JoystickEnterState(State state)
		{
			if (!isMouse)
			{
				EnterState((int)state);
			}
		}

		/// <summary>
		/// Clamps pos to the form's rect, scaled by 0.9 around the form's position. For example, a
		/// form at x 960 with xMin -960 and xMax 960 gives bounds of 96 to 1824, so x 1900 becomes
		/// 1824 and counts as a hit. In mouse mode it still clamps but always reports false.
		/// </summary>
		private bool TriggerEdge(ref Vector2 pos)
		{
			float x = pos.x;
			float y = pos.y;
			const float scale = 0.9f;

			(float, bool) TriggerEdgeSingle(float v, float min, float max)
			{//return (newPos, triggerEdge)
				bool hit = false;
				if (v > max)
				{
					hit = true;
					v = max;
				}
				else if (v < min)
				{
					hit = true;
					v = min;
				}
				return (v, hit);
			}
			bool triggerEdge = false;
			bool b;
			(x, b) = TriggerEdgeSingle(x, cursorRect.position.x + cursorRect.rect.xMin * scale, cursorRect.position.x + cursorRect.rect.xMax * scale);
			triggerEdge = triggerEdge || b;
			(y, b) = TriggerEdgeSingle(y, cursorRect.position.y + cursorRect.rect.yMin * scale, cursorRect.position.y + cursorRect.rect.yMax * scale);
			triggerEdge = triggerEdge || b;

			pos = new Vector2(x, y);

			return isMouse ? false : triggerEdge;
		}

		/// <summary>
		/// Slot types with no widget are ignored. The select listener is rebound on each update; a
		/// null item clears the icon and name and leaves no tip.
		/// </summary>
		private void UpdateEquip(EquipType type, InventoryEx item)
		{
			if (wgInventory == null) return;

			var wgEquips = wgInventory.WgEquips;
			if (!wgEquips.ContainsKey(type))
			{
				return;
			}

			wgEquips[type].SelectEvent.RemoveAllListeners();
			wgEquips[type].SetImage(item?.Item?.Icon);
			wgEquips[type].Textstring = item?.Item?.Name;
			if (item != null)
			{
				wgEquips[type].SelectEvent.AddListener(() =>
				{
					wgInventoryTip.ShowTip(wgEquips[type].GetComponent<RectTransform>(), item);
				});
			}
		}

		/// <summary>
		/// The queue receives the list of units that have not yet acted.
		/// </summary>
		private void UpdateTurn(string turn, List<BattleUnit> unprocessUnit)
		{
			textTurn.text = turn;
			wgUnitQueue.Units = unprocessUnit;
		}

		/// <summary>
		/// On each new active unit it resets skills and tips, re-reads the input type for cursor
		/// mode, and shows the bottom panel only for a player turn.
		/// </summary>
		private void OnUnitChange(BattleUnit unit)
		{
			wgUnitQueue.SetCurrentUnit(unit);

			activeSkillController.ChangeModel(unit);
			wgSkillTip.Hide();
			wgButtonTip.Hide();

			UpdateAP(unit.AP, unit.MaxAP);
			isMouse = inputManager.CurrentInput.InputType == InputType.Mouse;
			mouseCursor.SetActive(!(inputManager.CurrentInput.InputType == InputType.Mouse));
			if (!IsAI) PanelButtomActive(true);
			else PanelButtomActive(false);

		}

		/// <summary>
		/// After the removal, the current unit is marked again following an await 0.
		/// </summary>
		private async void OnUnitRemove(BattleUnit unit)
		{
			wgUnitQueue.Remove(unit);
			await 0;
			wgUnitQueue.SetCurrentUnit(controller.Current);
		}

		private void OnUnitAdd(BattleUnit unit)
		{
			wgUnitQueue.Add(unit);
		}

		/// <summary>
		/// The target x is minus width times scale only when opening a panel at x 0 or more;
		/// otherwise it is 0. Example: a 300-wide panel at scale 1 and x 0 with open true goes to
		/// -300. Opening again from -300 targets 0.
		/// </summary>
		private void DoDrawerAnimaion(RectTransform panel, Action callback, bool open = true, float duration = .2f)
		{
			float b = (panel.anchoredPosition.x >= 0f & open)? -panel.sizeDelta.x*panel.transform.localScale.x : 0f;
			panel.DOAnchorPosX(b, duration).OnComplete(() =>
				{
					callback?.Invoke();
				}
			);
		}

		/// <summary>
		/// Refills from the newest ten messages. 25 messages start at index 15; 4 messages start at
		/// 0.
		/// </summary>
		private void UpdateBattleMessage(int count)
		{
			wgMessageScroll.totalCount = count;
			wgMessageScroll.RefillCells(Math.Max(count - 10, 0));
		}

		/// <summary>
		/// Nothing is shown for a unit with no scene object.
		/// </summary>
		private void OnBillboardMessage(BattleUnit unit, MessageType type, string message = "")
		{
			if (unit.Object)
			{
				wgBillboardPanel?.ShowMessage(unit.Object.transform, message, type);
			}
		}

		// 更新徽將名稱
		private void UpdateCurrent(SkillNodeType e, SkillNodeItem node, int preUseAp)
		{
			// Operative nodes go to the operative button, and every other type goes to the
			// counter-attack button.
			if (e == SkillNodeType.Operative)
			{
				UpdateCurrentSkill(currentNeigon, node, preUseAp);
			}
			else {
				UpdateCurrentSkill(currentCounterAttack, node, preUseAp);
			}

		}

		/// <summary>
		/// 更新AP 並且控制waiting button
		/// </summary>
		/// <param name="ap"></param>
		/// <param name="maxAP"></param>
		private void UpdateAP(int ap, int maxAP)
		{
			if (wgWaitingButton.Interactable)
			{
				wgWaitingButton.Interactable = ap > 0 && controller.UnprocessUnit.Count > 0;
			}
		}

		/// <summary>
		/// 更新Current skill UI and Event
		/// </summary>
		/// <param name="button"></param>
		/// <param name="node"></param>
		/// <param name="preUseAp"></param>
		private void UpdateCurrentSkill(WgImageButton button, SkillNodeItem node, int preUseAp)
		{
			// Old select listeners are cleared so updates do not stack. The AP preview is bound
			// even for a null node, while the tip needs a node.
			if (button)
			{
				button.SelectEvent.RemoveAllListeners();
				button.SetImage(node?.Icon);
				button.SelectEvent.AddListener(() => OnPreviewUsePoint(preUseAp));

				// 加在上面就可以顯示
				if (node != null)
				{
					button.SelectEvent.AddListener(() => wgSkillTip.ShowTip(button.GetComponent<RectTransform>(), node, Fenratro.Data.Graph.eSkillNodeType.Clicked, 0));
				}
			}
		}

		/// <summary>
		/// 顯示子面板
		/// </summary>
		/// <param name="item"></param>
		private async void OnUseEquip(InventoryEx item)
		{
			UIOverlay ui = uiManager.Open<UIOverlay>();
			if (ui == null)
			{
				return;
			}

			var parent = wgInventory.WgEquips[EquipType.MajorWeapon].transform.parent;

			UIBlock node = ui.CreateWidget<UIWidget>(parent.GetComponent<UIWidget>()).gameObject.AddComponentIfNotExist<UIInputSelectable>().gameObject.AddComponentIfNotExist<UIBlock>();
			var equips = node.GetComponentsInChildren<WgBufferCell>();

			void settingEquip(WgBufferCell equip, EquipType type, InventoryEx itemEx, Image icon)
			{
				equip.Confrim.DownEvent.RemoveAllListeners();
				equip.SelectEvent.RemoveAllListeners();
				equip.Confrim.DownEvent.AddListener(() =>
				{
					uiController.OnEquipUse(type, itemEx);
					ui.Close();
				});
				equip.SetImage(icon.overrideSprite);
				equip.gameObject.SetActive(true);
			};

			settingEquip(equips[0], EquipType.MajorWeapon, item, wgInventory.WgEquips[EquipType.MajorWeapon].GetImage());
			settingEquip(equips[1], EquipType.MinorWeapon, item, wgInventory.WgEquips[EquipType.MinorWeapon].GetImage());

			node.transform.position = parent.position;

			var input = node.gameObject.AddComponentIfNotExist<UIInputSelectable>();

			await 0;

			ui.Init(new List<UIInputSelectable>() { input });

		}

		#region SkillShortcut

		/// <summary>
		/// Replaces the queue's unit list.
		/// </summary>
		private void OnChangeQueue(List<BattleUnit> units, BattleUnit current)
		{
			wgUnitQueue.Units = units;
		}

		/// <summary>
		/// wgActiveSkill 底下
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="isOpen"></param>
		/// <param name="skill"></param>
		private void UpdateSkillCell(int idx, bool isOpen, SkillNodeItem skill, bool canUse)
		{
			var wg = this.wgSkillShortcutBar[idx];
			if (!wg.IsActive()) return;

			wg.SelectEvent.RemoveAllListeners();
			wg.Confrim.DownEvent.RemoveAllListeners();

			wg.TextName = skill?.Name;
			wg.SkillIcon = skill?.Icon;
			wg.SetYinAndYangImage(skill?.YinYangColor ?? Color.clear);
			wg.SetMaskActive(!canUse);

			wg.SelectEvent.AddListener(() =>
			{
				if (wgSkillTip && skill != null)
				{
					wgSkillTip.ShowTip(wg.GetComponent<RectTransform>(), skill, Fenratro.Data.Graph.eSkillNodeType.Clicked, 0);
				}

				if (skill != null)
				{
					OnPreviewUsePoint(skill.ActionPointCost);
				}
			});

			if (canUse & isOpen)
			{
				wg.Confrim.DownEvent.AddListener(() =>
				{
					uiController.OnSkillShortcutClick(skill);
				});
			}
		}

		private void UpdateAfterMoveCanUse(int idx, bool active)
		{
			wgSkillShortcutBar[idx].SetMoveIconActive(active);
		}

		#endregion
		// 點他就開啟的menu
		private void OpenLearned(SkillNodeItem node)
		{
			if (IsAI) return;
			UIOverlay ui = uiManager.Open<UIOverlay>();

			WgSkillShortcutBar menu = ui.CreateWidget<WgSkillShortcutBar>(wgSkillShortcutBar);

			menu.transform.position = wgSkillShortcutBar.transform.position;

			int i = 0;
			foreach (var wg in menu)
			{
				int idx = i;
				wg.Interactable = true;
				wg.Confrim.DownEvent.AddListener(() =>
				{
					uiController.OnSkillEndDrag(idx, node);
					ui.Close();
				});
				i++;
			}

			ui.Init(new List<UIInputSelectable>() { menu.InputSelectable });
		}

		private void UpdateInvtab(int idx, int currentIndex, bool active)
		{
			if (wgInventory)
			{
				wgInventory.SetTabEnable(idx, active);
				wgInventory.ConfrimDown(currentIndex);
			}
		}

		private void CurrentCounterShow(bool active)
		{
			if (currentCounterAttack)
			{
				currentCounterAttack.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Opens an overlay with clones of the operative-skill widget and tip; the tip starts at x
		/// 10000. Input starts the first time the cell count changes, and that handler then clears
		/// itself. A click runs action and closes after a 0.1 second Timer. Closing clears
		/// OnClicked completely, unhooks the tip, and raises Rest.
		/// </summary>
		private void OpenLearnSkill(Action<SkillNodeItem> action, WgBattleSkillController skillkController)
		{
			if (IsAI) return;

			UIOverlay ui = uiManager.Open<UIOverlay>();
			WgBattleSkill learned = ui.CreateWidget<WgBattleSkill>(wgOperativeSkill);
			learned.Show();

			WgSkillTreeTip tip = ui.CreateWidget<WgSkillTreeTip>(wgSkillTip);
			tip.Show();
			tip.transform.position = new Vector3(10000, 0);


			skillkController.OnSelectEvent += tip.ShowTip;
			skillkController.OnDeselectEvent += tip.Hide;

			learned.OnCellCountChange += () =>
			{
				ui.Init(new List<UIInputSelectable>() { learned.InputSelectable });
				learned.OnCellCountChange = null;
			};
			learned.transform.position = wgOperativeSkill.transform.position;

			skillkController.OnClicked += s =>
			{
				action?.Invoke(s);
				void close()
				{
					ui.Close();
				};
				new Timer(.1f, close).Start();
			};

			ui.OnClose += () =>
			{
				skillkController.OnClicked = null;

				skillkController.OnSelectEvent -= tip.ShowTip;
				skillkController.OnDeselectEvent -= tip.Hide;
				Rest?.Invoke();
			};

			skillkController.AddView(learned);
			skillkController.ChangeModel(controller.Current);

			Overlay?.Invoke();
		}

		/// <summary>
		/// Shown as value, slash and space, then max; 12 and 50 give "12/ 50".
		/// </summary>
		private void UpdateWeight(float value, float maxValue, Color color)
		{
			if (wgInventory)
			{
				wgInventory.wgWeight.Text_2 = value.ToString() + "/ " + maxValue.ToString();
				wgInventory.wgWeight.Color_2 = color;
			}
		}

		#endregion

		#region 測試用

		/// <summary>
		/// Editor button that opens an overlay built from the shortcut bar's buttons.
		/// </summary>
		[Fenratro.Utility.Button]
		public void CreateWidgetTest()
		{
			var buttons = wgSkillShortcutBar.GetComponentsInChildren<WgButton>();

			UIOverlay ui = uiManager.Open<UIOverlay>();

			ui.CreateWidgetByButtons(buttons);
		}

		[Fenratro.Utility.Button]
		public void TestRectMax()
		{
			var r = mouseCursor.GetComponent<RectTransform>();
			Logger.Log("P: " + r.position + "l: " + r.localPosition);
		}

		/// <summary>
		/// Flipped after each AnimationTest call, so the first call moves the panels outward and
		/// the next moves them back.
		/// </summary>
		private bool s = false;
		[Fenratro.Utility.Button]
		public void AnimationTest()
		{
			PlayAnimation(s);
			s = !s;
		}

		#endregion

		/// <summary>
		/// Cast to int for NowState and SetInput. None is the free-cursor mode that Update, OnMove
		/// and the right stick act on; each other value names the panel that has input.
		/// </summary>
		private enum State
		{
			None,
			SkillShortcut,
			Inventory,
			LearnedSkill,
			UnitQueue,
			Information,
			UnitProfile,
			Message
		}
	}
}
