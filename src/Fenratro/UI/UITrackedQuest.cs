/*
 * Hosts the tracked-quest panel. It owns a TrackedQuestController and wires the controller's
 * events to the tab and list widgets, so the controller drives the title, the side-quest cells,
 * the item counts and the panel state. The wiring is done in Start before the first Initialize,
 * and OnDestroy removes the same handlers. Show reinitializes the controller and registers its
 * events, and Hide unregisters them. SetLayout moves the container vertically, scaled to the
 * screen height.
 */
using UnityEngine;

namespace Fenratro.UI
{
	public class UITrackedQuest : UIForm
	{
		[SerializeField]
		private GameObject container;

		[SerializeField]
		private WgTrackedQuestTab wgTab;

		[SerializeField]
		private WgTrackedQuestList wgList;

		[SerializeField]
		[DisplayName("小地圖收起時的Y移動量")]
		private float newY;

		/// <summary>
		/// Created in Awake so that it exists when Start subscribes the widgets to it.
		/// </summary>
		private TrackedQuestController controller;

		[SerializeField]
		private float defaultY = 700f;

		protected override void Awake()
		{
			base.Awake();
			controller = new TrackedQuestController();
		}

		protected override void Start()
		{
			base.Start();
			controller.resetCells += wgList.ResetCells;
			controller.setMainQuestName += wgTab.SetTitleText;
			controller.createSideQuest += wgList.CreateSideQuestCell;
			controller.deleteSideQuest += wgList.DeleteSideQuestCell;
			controller.updateCount += wgList.UpdateItemCount;
			controller.showPanel += wgTab.ShowPanel;
			wgTab.showPanel += ShowQuestPanel;

			// The handlers must be attached before Initialize so that the title and cells it
			// produces reach the widgets.
			controller.Initialize();
			// Forces the tab open; ShowPanel(bool) returns early if the tab is already open.
			wgTab?.ShowPanel(true);
		}

		protected override void OnDestroy()
		{
			controller.resetCells -= wgList.ResetCells;
			controller.setMainQuestName -= wgTab.SetTitleText;
			controller.createSideQuest -= wgList.CreateSideQuestCell;
			controller.deleteSideQuest -= wgList.DeleteSideQuestCell;
			controller.updateCount -= wgList.UpdateItemCount;
			controller.showPanel -= wgTab.ShowPanel;
			wgTab.showPanel -= ShowQuestPanel;
			base.OnDestroy();
		}

		public override void Show()
		{
			base.Show();
			controller.Initialize();
			controller.RegisterEvents();
		}

		public override void Hide()
		{
			controller.UnregisterEvents();
			base.Hide();
		}

		private void ShowQuestPanel(bool openState)
		{
			wgList.gameObject.SetActive(openState);
		}

		/// <summary>
		/// 依據地圖狀態格式化顯示
		/// </summary>
		public void SetLayout(bool boolean)
		{
			// Positions are authored for a screen 1080 pixels high. On a 720-pixel screen, screen
			// is about 0.667 and defaultY 700 becomes about 467.
			float screen = Screen.height / 1080f;
			Vector3 sameLayerPos = new Vector3(container.transform.position.x, defaultY * screen, 0);
			// True keeps the container at the scaled defaultY; false adds the scaled newY offset
			// on top of it.
			container.transform.position = boolean ? sameLayerPos : sameLayerPos + new Vector3(0, newY* screen, 0); 
		}
	}
}
