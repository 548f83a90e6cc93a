/*
 * Teleport map screen. On Start it takes input, tells the main state machine a UI is open, and
 * places icons for the player and each teleporter on the map browser. Moving, LT/RT zoom and
 * clicking drive the browser. When the browser asks for a transfer, a yes/no dialog confirms it,
 * and a yes moves the player through MapController and closes the screen. Update keeps the center
 * marker visible for non-mouse input and hides it under the mouse pointer. Closing pops input and
 * sends FINISHED.
 */
using BehaviourMachine;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Events;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Controller;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    /// <summary>
    /// 傳送界面
    /// </summary>
    public class UITransfer : UIForm
    {
        [SerializeField, DisplayName("玩家Icon")]
        private WgMapIcon playerIconPrefab;

        [DisplayName("傳送點Icon")]
        public WgMapIcon transferIconPrefab;

        [DisplayName("Icon們的父物件")]
        public Transform iconsParent;

        [DisplayName("地圖瀏覽器")]
        public WgMapBrowser mapBrowser;

        [DisplayName("icon圖示")]
        public Sprite[] sprites;

        #region Fields

        /// <summary>
        /// Built fresh in CreateIcons; supplies the player position the map is centered on.
        /// </summary>
        private IMapInfo mapInfo;

        // 傳送點清單
        private List<ITeleporterInfo> teleporters = new List<ITeleporterInfo>();

        private List<WgMapIcon> iconsList = new List<WgMapIcon>();

        private MapController mapController;
        private StringTableController stringTableController;
        #endregion Fields

        protected override void Awake()
        {
            mapController = new MapController();
            stringTableController = new StringTableController();
        }

        protected override void Start()
        {
            Game.Input.Push(this);
            Game.FSM.SendEvent("UIOPEN");

            CreateIcons();

            //預設EnterBlock
            mapBrowser.EnterBlock += () =>
            {
                EnterState(State.Transfer);
            };
            SetInput(State.Transfer, mapBrowser.InputSelectable);
            EnterState(State.Transfer);

            // The browser calls this with a location name to open the confirmation dialog.
            mapBrowser.showTransferEvent = ShowTransfer;
        }

        // 生成Icon
        // 生成Transfer
        // 取第一個Player把他資料掛上Data
        private void CreateIcons()
        {
            mapInfo = new MapInfo();

            mapBrowser.CenterAlign(mapInfo.Player.Position);
            // 初始化 Player
            CreateIcon(mapInfo.Player, QuestMapIconType.Player);

            // 列出傳送點
            List<TeleporterItem> teleporter = mapController.GetTeleporters;
            if (teleporter.Count > 0)
            {
                foreach (TeleporterItem data in teleporter)
                {
                    CreateIcon<TeleporterItem>(data, QuestMapIconType.Teleporter);
                }
            }
        }

        /// <summary>
        /// 生成Icon並靜態綁定資料
        /// </summary>
        /// <param name="mapInfo">要綁定的地圖資訊</param>
        /// <param name="type"></param>
        public void CreateIcon<T>(T mapInfo, QuestMapIconType type) where T : IMapInfoBase
        {
            WgMapIcon go = new WgMapIcon();
            string text = string.Empty;
            Sprite img = null;

            // Player icons get the text "Player", sprites[0] and the player's rotation. Teleporter
            // icons get no text and sprites[1], so sprites needs at least two entries.
            switch (type)
            {
                case QuestMapIconType.Player:
                    go = Instantiate(playerIconPrefab, iconsParent, false);
                    text = "Player";
                    img = sprites[0];
                    PlayerIconRotate(go);
                    break;
                case QuestMapIconType.Teleporter:
                    go = Instantiate(transferIconPrefab, iconsParent, false);
                    img = sprites[1];
                    break;
            }

            // Data is bound once here; this form does not update the icon's data afterwards.
            go.SetData(text, mapInfo, img, type);

            // icon存取用
            iconsList.Add(go);
            // icon位置調整，Position需在CoroutineUpdate()才被顯示
            StartCoroutine(mapBrowser.RegisterIcon(go));
        }

        #region InputEvents

        /// <summary>
        /// 鍵盤滑鼠操作
        /// </summary>
        /// <param name="e"></param>
        public override void OnKeyDown(InputEventArgs e)
        {
            // Cancel closes the screen and left click calls the browser's CenterClick. Both return
            // without reaching the base handler.
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }

            if (e.Key == Key.MouseLeft)
            {
                mapBrowser.CenterClick();
                return;
            }

            base.OnKeyDown(e);
        }

        public override void OnKeyHeld(InputEventArgs e)
        {
            // Zoom changes by 0.5 × deltaTime per frame, about 0.5 per second of holding. LT
            // passes a positive amount and RT a negative one.
            float speed = 0.5f;

            if (e.Key == Key.LT)
            {
                mapBrowser.Zoom(speed * Time.deltaTime);
            }

            if (e.Key == Key.RT)
            {
                mapBrowser.Zoom(speed * -Time.deltaTime);
            }

            base.OnKeyHeld(e);
        }

        public override void OnMove(Vector2 diretion)
        {
            base.OnMove(diretion);

            // A zero vector still reaches the base handler but not the map, so the map only moves
            // on real input.
            if (diretion != Vector2.zero)
            {
                mapBrowser.ControlMap(diretion);
            }
        }

        #endregion InputEvents

        private void Update()
        {
            //圈圈跟滑鼠控制
            Color cColor = mapBrowser.center.GetComponent<Text>().color;

            // For non-mouse input the marker is shown and catches raycasts. For the mouse it
            // follows the pointer, turns transparent and stops catching raycasts, so it does not
            // block hover events on icons under it.
            if (mapController.GetNowInputType() != InputType.Mouse)
            {
                if (cColor.a != 255f)
                {    //不是滑鼠
                    mapBrowser.center.GetComponent<Text>().color = new Color(255f, 255f, 255f, 255f);
                    mapBrowser.center.GetComponent<Text>().raycastTarget = true;
                }
            }
            else
            {
                //換滑鼠控制時會跳動會有殘影
                mapBrowser.center.transform.position = Input.mousePosition;
                if (cColor.a != 0f)
                {   //是滑鼠
                    mapBrowser.center.GetComponent<Text>().color = new Color(255f, 255f, 255f, 0f);
                    mapBrowser.center.GetComponent<Text>().raycastTarget = false;
                    //圈圈會遮住ICON影響到HOVER事件
                }
            }

            //抓到距離進去更新Icon
            if (mapController.GetTeleporters.Count <= 0)
            {
                // With no teleporters there is nothing to pick, so the main-icon search is
                // skipped.
                return;
            }

            //Main Center以Viewport座標計算
            if (Vector2.Distance(
                    Camera.main.ScreenToViewportPoint(mapBrowser.center.transform.position),
                    mapBrowser.centerPosition) >= 0.005f)
            {
                // The marker's screen position is converted to viewport space (0 to 1 on each
                // axis) and compared with the browser's centerPosition. A gap of 0.005 or more,
                // i.e. half a percent of the screen, calls GetMainIcon.
                mapBrowser.GetMainIcon();
            }
        }

        #region KeyEvents

        public override void Close()
        {
            Game.Input.Pop(this);
            Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
            base.Close();
        }

        #endregion KeyEvents

        /// <summary>
        /// Icon統一轉換Util
        /// </summary>
        /// <param name="playerIcon"></param>
        private void PlayerIconRotate(WgMapIcon playerIcon)
        {
            // The icon is rotated opposite to the player's yaw: a player at 90 degrees gives an
            // icon angle of -90. An object tagged Player must exist in the scene.
            float angle = -GameObject.FindWithTag("Player").transform.eulerAngles.y;
            playerIcon.SetImageRotation(angle);
        }

        /// <summary>
        /// 傳送確定UI
        /// </summary>
        /// <param name="locationName"></param>
        private void ShowTransfer(string locationName)
        {
            var ui = Game.UI;
            var header = string.Empty;
            // The prompt is the localized UITransferMessage text, followed directly by the
            // location name and a question mark.
            var content = stringTableController.GetValue("UITransferMessage") + locationName + "?";

            var LocationName = locationName;
            Action<bool> onResult = (boolean) =>
            {
                if (boolean)
                {
                    ConfirmTransfer(LocationName);
                }
                else
                {
                    CancelTransfer();
                }
            };

            ui.ShowDialog(header, content, onResult);
        }

        private void ConfirmTransfer(string locationName)
        {
            // The transfer runs before Close, so the input pop and the FINISHED event come after
            // the move.
            mapController.Transfer(locationName);
            Close();
        }

        private void CancelTransfer()
        {
        }
    }
}
