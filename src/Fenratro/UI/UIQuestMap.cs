/*
 * Builds a map and quest-log window: it places icons on a map browser, fills three quest lists (in
 * progress, completed, failed), and routes input to whichever of four states is active. Start
 * wires it up in order: LoadQuest creates the QuestController and hands it callbacks into this
 * view, CreateIcons places icons on the map, and quest tracking is applied at the end of the first
 * frame. In the map state, keys, sticks and Update drive panning, zoom, the center crosshair and a
 * single player-placed tag. MapController owns the tagged position and teleport; QuestController
 * decides tracking and tips and calls back to mark cells and icons. Toggles in the last region add
 * and remove collectable-point icons.
 */
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 與小地圖相關的視窗 (地圖的icon/地圖/任務列表)
    /// </summary>
    public class UIQuestMap : UIForm, INewHintView
    {
        #region [ field ]
        /// <summary>
        /// 任務tab時，準心與Icon作用的有效距離(Viewport)
        /// </summary>
        [DisplayName("準心與Icon作用的有效距離(Viewport)")]
        [SerializeField]
        private float centerTriggerRadius = 0.05f;

        /// <summary>
        /// Played once from MarkQuestCell each time a quest becomes tracked.
        /// </summary>
        [SerializeField]
        private SoundEffect TrackQuestSound = new SoundEffect("TrackQuest");

        /// <summary>
        /// 是否顯示玩家的icon
        /// </summary>
        [SerializeField]
        [DisplayName("是否顯示玩家")]
        private bool playerVisible;

        /// <summary>
        /// 是否顯示區域的icon
        /// </summary>
        [DisplayName("是否顯示地區")]
        [SerializeField]
        private bool areaVisible;

        /// <summary>
        /// 是否顯示任務的icon
        /// </summary>
        [SerializeField]
        [DisplayName("是否顯示任務")]
        private bool questVisible;

        /// <summary>
        /// 是否顯示傳送點的icon
        /// </summary>
        [DisplayName("是否顯示傳送點")]
        [SerializeField]
        private bool teleporterVisible;

        /// <summary>
        /// 地圖區塊
        /// </summary>
        [SerializeField]
        [DisplayName("區塊：地圖")]
        private WgMapBrowser wgMapBrowser;

        /// <summary>
        /// 用來放全部的icon的父物件
        /// </summary>
        [SerializeField]
        [DisplayName("Icon的父物件")]
        private Transform iconsParent;

        /// <summary>
        /// 玩家icon的prefab
        /// </summary>
        [DisplayName("玩家Icon Prefab")]
        [SerializeField]
        private WgMapIcon playerIconPrefab;

        /// <summary>
        /// 區域icon的prefab
        /// </summary>
        [SerializeField]
        [DisplayName("區域Icon Prefab")]
        private WgMapIcon areaIconPrefab;

        /// <summary>
        /// 任務icon的prefab
        /// </summary>
        [DisplayName("任務Icon Prefab")]
        [SerializeField]
        private WgMapIcon questIconPrefab;

        /// <summary>
        /// 傳送icon的prefab
        /// </summary>
        [DisplayName("傳送Icon prefab")]
        [SerializeField]
        private WgMapIcon transferIconPrefab;

        /// <summary>
        /// 標記icon的prefab
        /// </summary>
        [DisplayName("標記Icon Prefab")]
        [SerializeField]
        private WgMapIcon taggedIconPrefab;

        /// <summary>
        /// 進行中任務分頁
        /// </summary>
        [SerializeField]
        [DisplayName("區塊：進行中任務")]
        private WgQuestTab wgInprogress;

        /// <summary>
        /// 完成的任務分頁
        /// </summary>
        [DisplayName("區塊：完成的任務")]
        [SerializeField]
        private WgQuestTab wgCompleted;

        /// <summary>
        /// 失敗的任務分頁
        /// </summary>
        [SerializeField]
        [DisplayName("區塊：失敗的任務")]
        private WgQuestTab wgFailed;

        /// <summary>
        /// 進行中任務的父物件
        /// </summary>
        [SerializeField]
        [DisplayName("進行中任務的父物件")]
        private Transform inprogressParent;

        /// <summary>
        /// 已完成任務的父物件
        /// </summary>
        [DisplayName("已完成任務的父物件")]
        [SerializeField]
        private Transform completedParent;

        /// <summary>
        /// 失敗的任務的父物件
        /// </summary>
        [SerializeField]
        [DisplayName("失敗的任務的父物件")]
        private Transform failedParent;

        /// <summary>
        /// 顯示完整任務資訊的視窗
        /// </summary>
        [SerializeField]
        [DisplayName("任務提示視窗")]
        private WgQuestTip questTip;

        /// <summary>
        /// 任務列表每個元素的Cell的prefab
        /// </summary>
        [SerializeField]
        [DisplayName("QuestCell Prefab")]
        private WgQuestCell questCellPrefeb;

        /// <summary>
        /// 圖標預設圖片
        /// </summary>
        [SerializeField]
        private Sprite iconDefaultSprite;

        /// <summary>
        /// Handed with iconDefaultSprite and iconSprites to MapController.SetIconSprite in Awake.
        /// </summary>
        [SerializeField]
        private MappingIconSprite[] sprites;

        /// <summary>
        /// Created in CreateIcons; its Player entry gives the map's starting center and the player
        /// icon's data.
        /// </summary>
        private IMapInfo mapInfo;

        private MapController mapController;

        private StringTableController stringTableController;

        private QuestController questController;

        /// <summary>
        /// 任務列表用的scrollrect
        /// </summary>
        [DisplayName("任務列表ScrollRect")]
        [SerializeField]
        private ScrollRect scrollRect;

        /// <summary>
        /// The one tag icon, or null when no tag is shown; ShowTagIcon creates it and CancelTagIcon
        /// destroys it, keeping it in step with mapController.TaggedPosition.
        /// </summary>
        private WgMapIcon currentTagIcon;

        /// <summary>
        /// QuestCell的總數
        /// </summary>
        private int listCount = 0;

        /// <summary>
        /// 每次滾動幾比例
        /// </summary>
        private float scrollValue;

        /// <summary>
        /// 捲軸滾動最高邊界
        /// </summary>
        private float maxHeight;

        /// <summary>
        /// 捲軸滾動最低邊界
        /// </summary>
        private float minHeight;

        /// <summary>
        /// Indexed by icon type in CreateIcon and CreateCubeIcon; a type with no entry makes that
        /// indexer throw KeyNotFoundException, so the icon is never registered.
        /// </summary>
        private Dictionary<QuestMapIconType, Sprite> iconSprites = new Dictionary<QuestMapIconType, Sprite>();

        /// <summary>
        /// 類別映射Icon物件陣列
        /// </summary>
        private Dictionary<QuestMapIconType, List<IMapIcon>> TypeMappingIconObject = new Dictionary<QuestMapIconType, List<IMapIcon>>();

        /// <summary>
        /// 分頁任務的Cell list
        /// </summary>
        private List<WgQuestCell> inprogressCells = new List<WgQuestCell>();
        /// <summary>
        /// Filled by AddCell for indexes 1 and 2; only inprogressCells is searched when a quest is
        /// marked or unmarked.
        /// </summary>
        private List<WgQuestCell> completedCells = new List<WgQuestCell>();
        private List<WgQuestCell> failedCells = new List<WgQuestCell>();

        /// <summary>
        /// Current screen height over a 1080-pixel reference, used to scale the list's scroll
        /// edges.
        /// </summary>
        private float screenRatio;

        #endregion
        #region [ unity func ]
        /// <summary>
        /// Scroll edges scale with screen height: at 1440 pixels screenRatio is about 1.333, so
        /// maxHeight is about 1267 and minHeight 160.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            mapController = new MapController();
            stringTableController = new StringTableController();
            screenRatio = Screen.height / 1080f;
            maxHeight = 950 * screenRatio;
            minHeight = 120 * screenRatio;
            mapController.SetIconSprite(iconDefaultSprite, sprites, iconSprites);
        }

        protected override void Start()
        {
            base.Start();
            // Must run before CreateIcons, which reads questController for in-progress quests and
            // parent ids.
            LoadQuest();
            CreateIcons();
            // Tracking is applied only after the frame ends, once the icons created just above
            // exist under iconsParent.
            StartCoroutine(LoadTrackedQuestIconSprite());
            wgInprogress.EnterBlock += () => EnterInprogress();
            wgCompleted.EnterBlock += () => EnterCompleted();
            wgFailed.EnterBlock += () => EnterFailed();
            wgMapBrowser.EnterBlock += () => EnterMap();

            // Input states 1 to 3 are the three quest tabs and 4 is the map; NowState is compared
            // against these same numbers throughout.
            SetInput(1, wgInprogress.InputSelectable);
            SetInput(2, wgCompleted.InputSelectable);
            SetInput(3, wgFailed.InputSelectable);
            SetInput(4, wgMapBrowser.InputSelectable);

            // The window opens on the map.
            EnterMap();

            wgMapBrowser.showTransferEvent = ShowTransfer;
            wgInprogress.onCkick = OnTabClick;
            wgInprogress.needScroll = NeedScroll;
            wgInprogress.getStringTable = stringTableController.GetValue;
            wgCompleted.onCkick = OnTabClick;
            wgCompleted.needScroll = NeedScroll;
            wgCompleted.getStringTable = stringTableController.GetValue;
            wgFailed.onCkick = OnTabClick;
            wgFailed.needScroll = NeedScroll;
            wgFailed.getStringTable = stringTableController.GetValue;
            questTip.getStringTable = stringTableController.GetValue;

            // Runs once, after LoadQuest has filled all three lists, so the scroll step reflects
            // the loaded cells.
            OnListCountChanged();
        }

        protected override void OnDestroy()
        {
            // Runs the hint-clearing callback given through OnViewExit, if one was set.
            clearNewHint?.Invoke();
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (NowState == 4)
            {
                // Right-click or X stores the center's map position as the tag and toggles the tag
                // icon; these keys are not MouseLeft, so they also reach base.OnKeyDown below.
                if (e.Key == Key.MouseRight || e.Key == Key.X)
                {
                    Vector3 t = wgMapBrowser.GetMapPosition();
                    mapController.TaggedPosition = t;
                    ShowTagIcon(t);
                }
                // Left click goes only to the map browser and is not passed to the base handler.
                if (e.Key == Key.MouseLeft)
                {
                    wgMapBrowser.CenterClick();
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

        public override void OnKeyHeld(InputEventArgs e)
        {
            if (NowState == 4)
            {
                // Zoom per second; scaling by deltaTime keeps it frame-rate independent, e.g. at
                // 60 fps each held frame zooms by about 0.0083.
                float zoomRate = 0.5f;
                if (e.Key == Key.LT)
                {
                    wgMapBrowser.Zoom(zoomRate * Time.deltaTime);
                }
                if (e.Key == Key.RT)
                {
                    wgMapBrowser.Zoom(zoomRate * -Time.deltaTime);

                }
            }
            base.OnKeyHeld(e);
        }

        public override void OnMove(Vector2 diretion)
        {
            base.OnMove(diretion);

            // Base handling runs first; the map moves only in state 4 and only for a nonzero
            // direction.
            if (NowState == 4 && diretion != Vector2.zero)
            {
                wgMapBrowser.ControlMap(diretion);
            }
        }
        public override void OnRightStickMove(Vector2 direction)
        {
            base.OnRightStickMove(direction);
        }

        private void Update()
        {
            if (NowState == 4)
            {
                // Alpha is read once here and then compared before changing, so the color and
                // raycast setting are only rewritten when the input type switches.
                Color c = wgMapBrowser.center.GetComponent<Text>().color;
                // With a gamepad or keyboard the crosshair is visible, stays at the center and can
                // receive raycasts; with a mouse it follows the pointer, is hidden and ignores
                // raycasts.
                if (mapController.GetNowInputType() != InputType.Mouse)
                {
                    if (c.a != 255)
                    {
                        wgMapBrowser.center.GetComponent<Text>().color = new Color(255, 255, 255, 255);
                        wgMapBrowser.center.GetComponent<Text>().raycastTarget = true;
                    }
                }
                else
                {
                    wgMapBrowser.center.transform.position = Input.mousePosition;
                    if (c.a != 0)
                    {
                        wgMapBrowser.center.GetComponent<Text>().color = new Color(255, 255, 255, 0);
                        wgMapBrowser.center.GetComponent<Text>().raycastTarget = false;
                    }
                }
                // The browser is asked for its main icon only when the crosshair, in viewport
                // space, sits at least 0.005 away from the browser's centerPosition.
                if (Vector2.Distance(Camera.main.ScreenToViewportPoint(wgMapBrowser.center.transform.position), wgMapBrowser.centerPosition) >= 0.005f)
                {
                    wgMapBrowser.GetMainIcon();
                }
            }
        }
        #endregion
        #region [ EnterState ]
        private void EnterInprogress()
        {
            EnterState(1);
        }

        private void EnterCompleted()
        {
            EnterState(2);
        }

        private void EnterFailed()
        {
            EnterState(3);
        }

        private void EnterMap()
        {
            EnterState(4);
            // Each entry to the map resets the browser to its center.
            wgMapBrowser.ResetCenter();
        }
        #endregion
        #region [ create icons ]
        private void CreateIcons()
        {
            // Icons are added in order: player, quests, areas, the saved tag, then teleporters.
            mapInfo = new MapInfo();

            if (playerVisible)
            {
                // The map is centered on the player before the player icon is made.
                wgMapBrowser.CenterAlign(mapInfo.Player.Position);
                //建立玩家Icon
                CreateIcon(mapInfo.Player, QuestMapIconType.Player);
            }

            //取得問題開啟設定
            questVisible = Game.Setting.MapQuestIcon;
            // The game setting overrides the serialized questVisible here; IconTracked also
            // returns early when it is false, so tracking has no effect without quest icons.
            if (questVisible)
            {
                var keyValues = questController[QuestState.InProgress];
                if (keyValues != null && keyValues.Count > 0)
                {
                    foreach (QuestItem item in keyValues)
                    {
                        // A main quest gets its own icon only when it has no side quests; any
                        // other quest type gets one whenever its position is not default.
                        if (item.Type == QuestType.Main)
                        {
                            if (item.SideQuests == null || item.SideQuests.Count <= 0)
                            {
                                if (item.Position != default)
                                {
                                    //建立任務Icon
                                    CreateIcon(item, QuestMapIconType.Quest);
                                }
                            }
                        }
                        else
                        {
                            if (item.Position != default)
                            {
                                //建立任務Icon
                                CreateIcon(item, QuestMapIconType.Quest);
                            }
                        }
                    }
                }
            }

            if (areaVisible && mapController.GetAreas.Count > 0)
            {
                foreach (var item in mapController.GetAreas)
                {
                    //建立地區Icon
                    CreateIcon(item, QuestMapIconType.Area);
                }
            }

            var tp = mapController.TaggedPosition;
            // Restores a tag left from an earlier opening; the sentinel position (5000, 5000)
            // makes ShowTagIcon return without creating anything.
            ShowTagIcon(tp);

            if (teleporterVisible)
            {
                // Every teleporter entry in game data gets an icon regardless of position.
                var dict = Game.Data.Get<TeleporterItem>();
                if (dict.Count > 0)
                {
                    foreach (var item in dict)
                    {
                        CreateIcon(item.Value, QuestMapIconType.Teleporter);
                    }
                }
            }
        }

        /// <summary>
        /// 生成 Icon
        /// </summary>
        /// <typeparam name="T">要Icon化的資料</typeparam>
        /// <param name="mapInfo">資料</param>
        /// <param name="type">Icon類型</param>
        public void CreateIcon<T>(T mapInfo, QuestMapIconType type) where T : IMapInfoBase
        {
            WgMapIcon icon = new WgMapIcon();
            string parentQuestID = string.Empty;

            // parentQuestID is what IconTracked matches against: "Player" for the player, the area
            // id for areas, the quest's parent id for quests; teleporters keep the empty string,
            // which IconTracked never looks up.
            switch (type)
            {
                case QuestMapIconType.Player:
                    icon = Instantiate<WgMapIcon>(playerIconPrefab, iconsParent, false);
                    parentQuestID = "Player";
                    PlayerIconRotate(icon);
                    break;
                case QuestMapIconType.Area:
                    icon = Instantiate<WgMapIcon>(areaIconPrefab, iconsParent, false);
                    parentQuestID = mapController.GetAreaId(mapInfo.Name);
                    break;
                case QuestMapIconType.Quest:
                    icon = Instantiate<WgMapIcon>(questIconPrefab, iconsParent, false);
                    parentQuestID = questController.GetParentId(mapInfo.Id);
                    break;
                case QuestMapIconType.Teleporter:
                    icon = Instantiate<WgMapIcon>(transferIconPrefab, iconsParent, false);
                    break;
                default:
                    break;
            }

            // Sprite comes from iconSprites by type, so the type must have been registered in
            // Awake.
            icon.SetData<T>(parentQuestID, mapInfo, iconSprites[type], type);
            icon.gameObject.SetActive(true);

            //類別映射物件
            #region [ 類別映射物件 ]
            if (!TypeMappingIconObject.ContainsKey(type))
            {
                List<IMapIcon> icons = new List<IMapIcon>();
                TypeMappingIconObject.Add(type, icons);
            }
            // Icons are grouped per type so DestroyCubeIcon can later find the herb, mineral and
            // bug icons it must remove.
            TypeMappingIconObject[type].Add(icon);
            #endregion
            // Registration with the browser runs as a coroutine started here, so it may finish
            // after this method returns.
            StartCoroutine(wgMapBrowser.RegisterIcon(icon));
        }

        /// <summary>
        /// 載入追蹤任務的Icon
        /// </summary>
        private IEnumerator LoadTrackedQuestIconSprite()
        {
            yield return new WaitForEndOfFrame();
            // The id goes through IconTracked, so an empty id or hidden quest icons make this a
            // no-op.
            string id = questController.TrackedQuestID;
            IconTracked(id,true);
        }

        /// <summary>
        /// 任務Icon的追蹤
        /// </summary>
        /// <param name="parentID">父任務ID</param>
        /// <param name="isTracked">是否追蹤</param>
        private void IconTracked(string parentID, bool isTracked)
        {
            if (!questVisible) return;
            if (parentID.IsNullOrEmpty()) return;
            
            if (isTracked)//追蹤
            {
                // Searches every icon under iconsParent, inactive ones included, so all icons
                // sharing a parent quest change together; icons at the default position are
                // skipped.
                List<WgMapIcon> list = iconsParent.GetComponentsInChildren<WgMapIcon>(true).Where(x => x.parentQuestID == parentID).ToList();
                if (list.HasData<WgMapIcon>())
                {
                    foreach (var item in list)
                    {
                        if (item.Position == default) continue;
                        item.SetTracked(true);
                    }
                }
                
            }
            else//取消追蹤
            {
                // Same search as the tracking branch, clearing the flag instead.
                List<WgMapIcon> list = iconsParent.GetComponentsInChildren<WgMapIcon>(true).Where(x => x.parentQuestID == parentID).ToList();
                if (list.HasData<WgMapIcon>())
                {
                    foreach (var item in list)
                    {
                        if (item.Position == default) continue;
                        item.SetTracked(false);
                    }
                }
            }
        }

        /// <summary>
        /// 玩家Icon旋轉
        /// </summary>
        /// <param name="playerIcon"></param>
        private void PlayerIconRotate(WgMapIcon playerIcon)
        {
            // The icon is turned by the negated world yaw, so a player facing 90 degrees gives an
            // image rotation of -90; an object tagged "Player" must exist, since FindWithTag
            // returns null otherwise.
            var playerRotate = -GameObject.FindWithTag("Player").transform.eulerAngles.y;
            playerIcon.SetImageRotation(playerRotate);
        }

        #region [ tag ]
        /// <summary>
        /// 顯示標記
        /// </summary>
        /// <param name="pos"></param>
        private void ShowTagIcon(Vector3 pos)
        {
            // (5000, 5000) marks no tag, the value CancelTagIcon writes back, so such positions
            // create nothing.
            if (pos.x >= 5000 && pos.y >= 5000)
            {
                return;
            }

            // Acts as a toggle: with no tag a new one is created at pos, otherwise the existing
            // tag is removed and pos is not used.
            if (currentTagIcon == null)
            {
                currentTagIcon = Instantiate<WgMapIcon>(taggedIconPrefab, iconsParent, false);
                currentTagIcon.parentQuestID = "Tag";
                currentTagIcon.Position = pos;
                currentTagIcon.gameObject.SetActive(true);
                StartCoroutine(wgMapBrowser.RegisterIcon(currentTagIcon));
                wgMapBrowser.UpdateIcons();
            }
            else
            {
                // In OnKeyDown, TaggedPosition has just been set to the new point; cancelling
                // overwrites it with the sentinel, so a second press clears the tag instead of
                // moving it.
                CancelTagIcon();
            }
        }

        private void CancelTagIcon()
        {
            if (currentTagIcon == null) return;

            // Resetting to the sentinel keeps the tag from being restored by CreateIcons next
            // time.
            mapController.TaggedPosition = new Vector3(5000, 5000);
            wgMapBrowser.UnregisterIcon(currentTagIcon);
            Destroy(currentTagIcon.gameObject);
            currentTagIcon = null;
        }
        #endregion
        #endregion
        #region [ all quest ]
        private void LoadQuest()
        {
            // Callbacks are assigned before LoadAllQuest so they are in place when the controller
            // builds the lists.
            questController = new QuestController(Game.PlayData.Quest);
            questController.UpdateTip = UpdateTip;
            questController.iconCenterAlign = wgMapBrowser.CenterAlign;
            questController.resetCenter = wgMapBrowser.ResetCenter;
            questController.showTip = questTip.Show;
            questController.hideTip = questTip.Hide;
            questController.AddCell = AddCell;
            questController.MarkTrackedQuest = MarkQuestCell;
            questController.unMarkTrackedQuest = UnmarkQuestCell;

            LoadAllQuest();
        }

        /// <summary>
        /// 載入所有任務
        /// </summary>
        private void LoadAllQuest()
        {
            // Indexes 0, 1 and 2 are the in-progress, completed and failed lists, the same indexes
            // AddCell branches on.
            questController.AddCells(0);
            questController.AddCells(1);
            questController.AddCells(2);
        }

        /// <summary>
        /// 增添cell到list panel
        /// </summary>
        private void AddCell(int index, QuestItem item, bool isTracked, bool isNew)
        {
            WgQuestCell cell = null;
            // Index 0 goes to the in-progress list and 1 to completed, both white; any other index
            // goes to failed, in red.
            if (index == 0)
            {
                cell = Instantiate(questCellPrefeb, inprogressParent, false);
                inprogressCells.Add(cell);
                cell.SetTextColor(Color.white);
            }
            else if (index == 1)
            {
                cell = Instantiate(questCellPrefeb, completedParent, false);
                completedCells.Add(cell);
                cell.SetTextColor(Color.white);
            }
            else
            {
                cell = Instantiate(questCellPrefeb, failedParent, false);
                failedCells.Add(cell);
                cell.SetTextColor(Color.red);
            }
            cell.Initialized(item.Id, item.Name, (int)item.Importance, isTracked);
            cell.SetCellActive(true);

            cell.SetAsNewQuest(isNew);
            cell.SetNewQuestText(stringTableController.GetValue("UIQuestMapCellNew"));

            // Clicks and selection go to the controller with this cell's quest; leaving the cell
            // hides the tip.
            cell.onClick = () => questController.OnCellClick(item);
            cell.onSelect = () => questController.OnCellEnter(item);
            cell.onDeselect = () => questTip.Hide();
            cell.needScroll = NeedScroll;

        }

        private void UpdateTip(string[] datas, List<QuestItem> sideQuest)
        {
            // The tip is shown before its text is filled.
            questTip.Show();
            questTip.UpdateTips(datas, sideQuest);
        }

        /// <summary>
        /// 設置分頁cell追蹤的任務
        /// </summary>
        /// <param name="id">追蹤的任務ID</param>
        private void MarkQuestCell(string id)
        {
            // Expects id to be an in-progress cell; List.Find returns null when none matches, and
            // MarkQuest would then throw.
            inprogressCells.Find(x => x.id == id).MarkQuest(true);
            IconTracked(id,true);
            TrackQuestSound.PlayOnce();
        }

        /// <summary>
        /// 取消分頁cell追蹤的任務
        /// </summary>
        /// <param name="id">取消追蹤的任務ID</param>
        private void UnmarkQuestCell(string id)
        {
            // Same lookup as MarkQuestCell, but untracking plays no sound.
            inprogressCells.Find(x => x.id == id).MarkQuest(false);
            IconTracked(id, false);
        }
        #endregion
        #region [ all quest func ]
        /// <summary>
        /// Highlights only the clicked tab; an index outside 0 to 2 changes nothing.
        /// </summary>
        private void OnTabClick(int idx)
        {
            if (idx == 0)
            {
                wgInprogress.ShowSelectImage(true);
                wgCompleted.ShowSelectImage(false);
                wgFailed.ShowSelectImage(false);
            }
            if (idx == 1)
            {
                wgInprogress.ShowSelectImage(false);
                wgCompleted.ShowSelectImage(true);
                wgFailed.ShowSelectImage(false);
            }
            if (idx == 2)
            {
                wgInprogress.ShowSelectImage(false);
                wgCompleted.ShowSelectImage(false);
                wgFailed.ShowSelectImage(true);
            }
        }

        private void NeedScroll(Vector3 position)
        {
            // Mouse input scrolls on its own, so only other input types auto-scroll as selection
            // nears an edge.
            if (Game.Input.CurrentInput.InputType == InputType.Mouse)
            {
                return;
            }

            // position.y is compared with the screen-scaled edges from Awake; past the top the
            // list moves up one step, below the bottom it moves down.
            if (position.y >= maxHeight)
            {
                scrollRect.verticalNormalizedPosition += scrollValue;
            }

            if (position.y <= minHeight)
            {
                scrollRect.verticalNormalizedPosition -= scrollValue;
            }

            // Keeps the normalized position within the ScrollRect's 0 to 1 range after a step.
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, 0f, 1f);
        }

        private void OnListCountChanged()
        {
            // Each tab adds its active cells plus one, e.g. 10, 5 and 6 cells give 11 + 6 + 7 =
            // 24.
            listCount = 0;
            int cellCount = inprogressParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += cellCount + 1;
            cellCount = completedParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += cellCount + 1;
            cellCount = failedParent.GetComponentsInChildren<WgQuestCell>().Length;
            listCount += cellCount + 1;

            // Under 19 rows the step is left unchanged, 0 unless set earlier, so NeedScroll does
            // not move the list.
            if (listCount < 19) return;
            // With 24 rows the step is 1 / (24 - 19) = 0.2, so five steps cross the whole list.
            scrollValue = 1f / (listCount - 19);
        }
        #endregion

        private void ShowTransfer(string locationName)
        {
            UIManager uIManager = Game.UI;
            string title = string.Empty;
            // Dialog text is the localized prefix, the location name and a question mark; the
            // title is empty.
            string content = stringTableController.GetValue("UITransferMessage") + locationName + "?";
            Action<bool> callback = (bool boolean) =>
            {
                if (boolean)
                {
                    ConfirmTransfer(locationName);
                }
                else
                {
                    CancelTransfer();
                }
            };
            // The answer comes back through callback: true teleports, false does nothing.
            uIManager.ShowDialog(title, content, callback, false);
        }

        private void ConfirmTransfer(string locationName)
        {
            mapController.TransferTo(locationName);
            // The window closes right after the transfer is requested.
            Close();
        }
        private void CancelTransfer() { }
        /// <summary>
        /// 用來清除New的Hint的Callback
        /// </summary>
        private Action clearNewHint;

        /// <summary>
        /// Stores the callback that OnDestroy invokes; a later call replaces the earlier one.
        /// </summary>
        public void OnViewExit(Action callback)
        {
            clearNewHint = callback;
        }

        #region [  ]
        [SerializeField, Space]
        private GameObject testBlock;
        [SerializeField]
        private Toggle tg_herb;
        [SerializeField]
        private Toggle tg_mineral;
        [SerializeField]
        private Toggle tg_bug;

        [SerializeField]
        private WgMapIcon herbIconPrefab;
        [SerializeField]
        private WgMapIcon mineralIconPrefab;
        [SerializeField]
        private WgMapIcon bugIconPrefab;


        /// <summary>
        /// Each toggle is reset to off before its listener is added, so the reset does not fire it;
        /// each call to this method adds one more listener per toggle.
        /// </summary>
        private void ShowEventCubes()
        {
            testBlock.gameObject.SetActive(true);
            tg_herb.isOn = false;
            tg_herb.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    CreateCubeIcon(MouseClickType.Collect);
                }
                else
                {
                    DestroyCubeIcon(MouseClickType.Collect);
                }
            });
            tg_mineral.isOn = false;
            tg_mineral.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    CreateCubeIcon(MouseClickType.Dig);
                }
                else
                {
                    DestroyCubeIcon(MouseClickType.Dig);
                }
            });
            tg_bug.isOn = false;
            tg_bug.onValueChanged.AddListener((on) =>
            {
                if (on)
                {
                    CreateCubeIcon(MouseClickType.Catch);

                }
                else
                {
                    DestroyCubeIcon(MouseClickType.Catch);
                }
            });

        }

        private void CreateCubeIcon(MouseClickType type)
        {
            // Only event cubes whose click type matches get icons, and only those at a non-default
            // position.
            IEnumerable<EventCubeItem> items = Game.Data.Get<EventCubeItem>().Values.Where(c => c.ClickType == type).ToList();
            foreach (var item in items)
            {
                if (item.Position != default)
                {
                    WgMapIcon icon = new WgMapIcon();
                    // Collect maps to Herb, Dig to Minaeral and Catch to Bug; DestroyCubeIcon uses
                    // the same mapping to find the icons to remove.
                    QuestMapIconType mapType = QuestMapIconType.Herb;
                    switch (type)
                    {
                        case MouseClickType.Collect:
                            icon = Instantiate<WgMapIcon>(herbIconPrefab, iconsParent, false);
                            mapType = QuestMapIconType.Herb;
                            break;
                        case MouseClickType.Dig:
                            icon = Instantiate<WgMapIcon>(mineralIconPrefab, iconsParent, false);
                            mapType = QuestMapIconType.Minaeral;
                            break;
                        case MouseClickType.Catch:
                            icon = Instantiate<WgMapIcon>(bugIconPrefab, iconsParent, false);
                            mapType = QuestMapIconType.Bug;
                            break;
                    }

                    // Cube icons use the item id as their first argument and an empty string as
                    // their second.
                    icon.SetData(item.Id, string.Empty, item.Position, iconSprites[mapType], mapType);
                    icon.gameObject.SetActive(true);

                    //類別映射物件
                    #region [ 類別映射物件 ]
                    if (!TypeMappingIconObject.ContainsKey(mapType))
                    {
                        List<IMapIcon> icons = new List<IMapIcon>();
                        TypeMappingIconObject.Add(mapType, icons);
                    }
                    TypeMappingIconObject[mapType].Add(icon);
                    #endregion
                    StartCoroutine(wgMapBrowser.RegisterIcon(icon));
                }
            }
        }

        private void DestroyCubeIcon(MouseClickType type)
        {
            QuestMapIconType mapType = QuestMapIconType.Herb;
            switch (type)
            {
                case MouseClickType.Collect:
                    mapType = QuestMapIconType.Herb;
                    break;
                case MouseClickType.Dig:
                    mapType = QuestMapIconType.Minaeral;
                    break;
                case MouseClickType.Catch:
                    mapType = QuestMapIconType.Bug;
                    break;
            }
            // Nothing happens if no icons of this type were ever created.
            if (!TypeMappingIconObject.ContainsKey(mapType)) return;
            List<IMapIcon> icons = TypeMappingIconObject[mapType];
            if (icons.Count <= 0) return;

            foreach (var icon in icons)
            {
                // An exception from one entry is swallowed so the rest of the list is still
                // processed.
                try
                {
                    WgMapIcon i = icon as WgMapIcon;
                    wgMapBrowser.UnregisterIcon(i);
                    Destroy(i.gameObject);
                }
                catch { }
            }
        }

        #endregion

    }
}
