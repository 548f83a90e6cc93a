/*
 * Drives a minimap HUD. UIMiniMap wires its buttons and sliders to a WgMinimapBrowser and creates
 * the player, tag and quest icons. Every FixedUpdate it recentres the browser on the player. The
 * browser clamps its scroll content inside a bound that depends on the zoom scale and reports any
 * overflow back as an offset for the player icon. After the end of that frame it places each
 * registered icon relative to the player, held within a fixed radius. Show builds a new
 * QuestController and subscribes to quest and clock events, and Hide removes quest icons and
 * unsubscribes, so Hide needs a prior Show.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Platform;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIMiniMap : UIForm
    {
        [SerializeField]
        [DisplayName("玩家Icon")]
        private WgMapIcon playerIconPrefab;

        [SerializeField]
        [DisplayName("地點標記Icon")]
        private WgMapIcon tagIconPrefab;

        [SerializeField]
        [DisplayName("任務Icon")]
        private WgMapIcon questIconPrefab;

        [DisplayName("Icon們的父物件")]
        public Transform iconsParent;

        [DisplayName("地圖瀏覽器")]
        public WgMinimapBrowser mapBrowser;

        [DisplayName("icon圖示")]
        public Sprite[] sprites;

        [SerializeField]
        private Button btnZoonIn;

        [SerializeField]
        private Button btnZoonOut;

        [SerializeField]
        private Slider sizeSlider;

        [SerializeField]
        private Slider transparencySlider;

        [SerializeField]
        private Button btnShowMap;

        [SerializeField]
        private Text locationText;

        [SerializeField]
        private Text northText;

        [SerializeField]
        private Text timeText;

        /// <summary>
        /// Holds every icon this form creates (player, quest and tag), so quest icons can later be
        /// found by iconType or QuestId and destroyed.
        /// </summary>
        private List<WgMapIcon> iconsList = new List<WgMapIcon>();

        [Inject]
        public SystemSetting SystemSetting { get; set; }

        [Inject]
        public Fenratro.Features.ITimeSystem TimeSystem { get; set; }

        [Inject]
        public UIManager UIManager { get; set; }

        /// <summary>
        /// Kept apart from the browser's icon list: the player icon is moved only by
        /// UpdatePlayerLocation, not by the browser's per-icon positioning.
        /// </summary>
        private WgMapIcon playerIcon;

        private IMapInfo mapInfo;

        private MapController mapController;

        private QuestController questController;

        private StringTableController stringTableController;

        private enum MapIconType
        {
            NPC
        }

        [SerializeField]
        private CanvasGroup browserCanvasGroup;

        [SerializeField]
        private CanvasGroup timeCanvasGroup;

        [SerializeField]
        private GameObject transparencyGroup;

        [SerializeField]
        private List<Sprite> showMapButtonSprites;

        public bool MapShowing => mapShowing;

        /// <summary>
        /// Starts true, so the first ShowMap click hides the map.
        /// </summary>
        private bool mapShowing = true;

        protected override void Awake()
        {
            // The controllers are created here because Start and Show read stringTableController
            // and mapController.
            base.Awake();
            stringTableController = new StringTableController();
            mapController = new MapController();
        }

        protected override void Start()
        {
            base.Start();

            // The browser reports how far the player has passed its scroll bound, and that offset
            // becomes the player icon's local position.
            mapBrowser.MovePlayerIcon = (pos) => UpdatePlayerLocation(pos);

            northText.text = stringTableController["UICompassDirection4"];

            btnShowMap.onClick.AddListener(ShowMap);
            btnZoonIn.onClick.AddListener(() => { mapBrowser.ZoomIn(); });
            btnZoonOut.onClick.AddListener(() => { mapBrowser.ZoomOut(); });
            sizeSlider?.onValueChanged.AddListener((value) => { mapBrowser.Zoom(value); });
            sizeSlider.gameObject.SetActive(false);
            // One slider sets the alpha of both the map and the clock groups; ShowMap reuses this
            // slider value when the map is shown again.
            transparencySlider.onValueChanged.AddListener((value) =>
            {
                browserCanvasGroup.alpha = value;
                timeCanvasGroup.alpha = value;
            });
            // Creates the player and tag icons once per form lifetime; quest icons are rebuilt on
            // every Show.
            CreateIcon();

            // With the default currentScale of 1 and zoomRatio 0.15, this steps to 0.85, sets map
            // grid visibility for that scale and recentres on the player.
            mapBrowser.ZoomOut();
        }

        public override void Show()
        {
            base.Show();

            // A new QuestController is built on every Show, and its delegates route quest icon
            // creation, removal and tracking changes back into this form.
            questController = new QuestController(Game.PlayData.Quest);
            questController.CreateIcon = (t, type) => CreateIcon(t, type);
            questController.DestroyIcon = (id) => UnloadQuestIcon(id);
            questController.OnTrackedChanged = () => OnTrackedQuestChanged();
            questController.RegisterEvents();
            TimeSystem.OnMinute += UpdateTime;
            // The tag icon is rebuilt only when the stored tag position differs from the one
            // recorded when the icon was first created.
            if (mapController.TaggedPosition != currentTagged)
            {
                CreateTagIcon(mapController.TaggedPosition);
            }
            CreateQuestIcon();
            UpdateTime();
            locationText.gameObject.SetActive(SystemSetting.MapPlayerPosition);
        }

        public override void Hide()
        {
            // Quest icons are destroyed before the controller's events are unregistered, so no
            // callback arrives for icons already gone.
            UnLoadQuestIcons();

            questController.UnregisterEvents();
            TimeSystem.OnMinute -= UpdateTime;

            base.Hide();
        }

        private void FixedUpdate()
        {
            // Recentres the map and refreshes the player's heading and coordinates on each physics
            // step.
            TrackPlayer();
        }

        private void UpdateTime()
        {
            var time = TimeSystem.CurrentTime;
            // Both parts are zero-padded, so 9 hours and 5 minutes gives "09:05".
            var timeStr = time.Hour.ToString("00") + ":" + time.Minute.ToString("00");
            timeText.text = timeStr;
        }

        private void CreateIcon()
        {
            //讀取庫存地圖資訊
            mapInfo = new MapInfo();

            var position = mapInfo.Player.Position;
            mapBrowser.CenterAlign(position);
            CreateIcon(mapInfo.Player, QuestMapIconType.Player);

            //tag
            position = mapController.TaggedPosition;
            CreateTagIcon(position);
        }

        /// <summary>
        /// 新增任務地圖Icon
        /// 依任務Parent
        /// </summary>
        private void CreateQuestIcon()
        {
            // When quest icons are disabled in the settings, none are created; UnLoadQuestIcons
            // checks the same flag.
            if (!SystemSetting.MapQuestIcon)
            {
                return;
            }
            questController.LoadQuest();
            var questOnList = questController[QuestState.InProgress];
            if (questOnList != null && questOnList.Count > 0)
            {
                foreach (var item in questOnList)
                {
                    // A main quest gets its own icon only when it has no side quests and a
                    // non-zero position; any other in-progress quest needs only a non-zero
                    // position. Vector3.zero is treated as no position.
                    if (item.Type == QuestType.Main)
                    {
                        if ((item.SideQuests == null || item.SideQuests.Count <= 0) && item.Position != Vector3.zero)
                        {
                            CreateIcon(item, QuestMapIconType.Quest);
                        }
                    }
                    else
                    {
                        if (item.Position != Vector3.zero)
                        {
                            CreateIcon(item, QuestMapIconType.Quest);
                        }
                    }
                }
            }
        }

        private void CreateIcon<T>(T mapInfo, QuestMapIconType type) where T : IMapInfoBase
        {
            // The switch only handles Player and Quest. Sprite indices are fixed: 0 for the
            // player, 2 for quests, and 1 for the tag in CreateTagIcon, so sprites needs at least
            // three entries.
            WgMapIcon mapIcon = new WgMapIcon();
            string tag = string.Empty;
            Sprite sprite = null;
            switch (type)
            {
                case QuestMapIconType.Player:
                    mapIcon = Instantiate(playerIconPrefab, iconsParent, false);
                    tag = GameConfig.PlayerTag;
                    sprite = sprites[0];
                    mapIcon.transform.localPosition = Vector3.zero;
                    break;

                case QuestMapIconType.Quest:
                    mapIcon = Instantiate(questIconPrefab, iconsParent, false);
                    mapIcon.QuestId = mapInfo.Id;
                    // A quest icon is tagged with its parent's id. It shows the tracked image when
                    // that parent id equals the tracked quest id, so every icon under the tracked
                    // parent is highlighted.
                    tag = questController.GetParentId(mapInfo.Id);
                    sprite = sprites[2];
                    var id = questController.TrackedQuestID;
                    if (tag == id)
                    {
                        mapIcon.trackedImage.gameObject.SetActive(true);
                        mapIcon.normalImage.gameObject.SetActive(false);
                    }
                    else
                    {
                        mapIcon.trackedImage.gameObject.SetActive(false);
                        mapIcon.normalImage.gameObject.SetActive(true);
                    }
                    break;
            }

            mapIcon.SetData(tag, mapInfo, sprite, type);
            // Hides the icon's label text, including an inactive one, since GetComponentInChildren
            // is called with true.
            mapIcon.GetComponentInChildren<Text>(true).gameObject.SetActive(false);

            iconsList.Add(mapIcon);

            // Other icons are registered with the browser, which positions them after the end of
            // the frame; the player icon stays at the centre offset set by UpdatePlayerLocation.
            if (type != QuestMapIconType.Player)
            {
                StartCoroutine(mapBrowser.RegisterIcon(mapIcon));
            }
            else
            {
                playerIcon = mapIcon;
            }
            mapIcon.gameObject.SetActive(true);
        }

        private WgMapIcon tagIcon;
        private Vector3 currentTagged;

        private void CreateTagIcon(Vector3 position)
        {
            // A position whose x and y are both 5000 or more is handled as no tag: an existing tag
            // icon is unregistered from the browser, destroyed and cleared.
            if (position.x >= 5000 && position.y >= 5000)
            {
                if (tagIcon != null)
                {
                    mapBrowser.UnregisterIcon(tagIcon);
                    Destroy(tagIcon.gameObject);
                    tagIcon = null;
                }
                return;
            }

            // The first call instantiates and registers the icon and records currentTagged; later
            // calls only move it, leaving currentTagged as first recorded.
            if (tagIcon == null)
            {
                tagIcon = Instantiate(tagIconPrefab, iconsParent, false);
                tagIcon.parentQuestID = "Tag";
                tagIcon.Position = position;
                tagIcon.normalImage.sprite = sprites[1];
                tagIcon.iconType = QuestMapIconType.Area;

                iconsList.Add(tagIcon);

                StartCoroutine(mapBrowser.RegisterIcon(tagIcon));
                currentTagged = position;
            }
            else
            {
                tagIcon.Position = position;
            }

            // The tag icon is forced into the viewport state with OnEnter, even though
            // RegisterIcon had called OnExit on it.
            tagIcon.inBrowserViewport = true;
            tagIcon.OnEnter();
        }

        private void UnLoadQuestIcons()
        {
            if (!SystemSetting.MapQuestIcon)
            {
                return;
            }
            // ToList takes a snapshot so that iconsList can be modified inside the loop without
            // invalidating the enumeration.
            var toDelete = iconsList.Where(x => x.iconType == QuestMapIconType.Quest).ToList();
            if (toDelete.Count == 0) { return; }
            foreach (var item in toDelete)
            {
                mapBrowser.UnregisterIcon(item);
                Destroy(item.gameObject);
                iconsList.Remove(item);
            }
        }

        private void UnloadQuestIcon(string id)
        {
            // Only the first icon with a matching QuestId is removed.
            var toDelete = iconsList.Where(x => x.QuestId == id).FirstOrDefault();
            if (toDelete == null) { return; }
            mapBrowser.UnregisterIcon(toDelete);
            Destroy(toDelete.gameObject);
            iconsList.Remove(toDelete);
        }

        private void OnTrackedQuestChanged()
        {
            // Rebuilds all quest icons so each one re-evaluates its tracked or normal image
            // against the new tracked quest id.
            UnLoadQuestIcons();
            CreateQuestIcon();
        }

        private void TrackPlayer()
        {
            var player = Game.PlayerFSM.Player;
            var pos = player.transform.position;
            mapBrowser.CenterAlign(pos);
            // The player's yaw is negated before it is passed to the icon's image rotation.
            var eulerY = -player.transform.eulerAngles.y;
            playerIcon?.SetImageRotation(eulerY);
            // Each coordinate gets two decimals, so (12.3456, 0, -3.1) shows as "12.35, 0.00,
            // -3.10".
            locationText.text = string.Format("{0:0.00}, {1:0.00}, {2:0.00}", pos.x, pos.y, pos.z);
        }

        private void UpdatePlayerLocation(Vector2 pos)
        {
            if (playerIcon != null)
            {
                playerIcon.transform.localPosition = pos;
            }
        }

        private void ShowMap()
        {
            mapShowing = !mapShowing;
            // Hiding sets alpha to 0 rather than deactivating the groups; showing restores the
            // current transparency slider value.
            browserCanvasGroup.alpha = mapShowing == true ? transparencySlider.value : 0;
            timeCanvasGroup.alpha = mapShowing == true ? transparencySlider.value : 0;
            transparencyGroup.gameObject.SetActive(mapShowing);
            btnShowMap.GetComponentInChildren<Image>().sprite = mapShowing == true ?
                showMapButtonSprites[0] :
                showMapButtonSprites[1];
            // Tells the tracked-quest panel, if it exists, which layout to use for the new map
            // state.
            var uiTrackedQuest = UIManager.Get(typeof(UITrackedQuest));
            if (uiTrackedQuest != null)
            {
                (uiTrackedQuest as UITrackedQuest).SetLayout(mapShowing);
            }
        }
    }

    /// <summary>
    /// Scrolls and scales the map content so that a world position sits at its centre, and keeps
    /// registered icons placed relative to the player.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class WgMinimapBrowser : UIBlock
    {
        [SerializeField]
        [DisplayName("螢幕解析度")]
        private Vector2 screenSize = new Vector2(1920, 1080);

        [DisplayName("真實世界大小")]
        [SerializeField]
        private Vector2 RealMapSize;

        [SerializeField]
        [DisplayName("地圖縮放最大值")]
        private float zoomScaleMax = 1.3f;

        [DisplayName("地圖縮放最小值")]
        [SerializeField]
        private float zoomScaleMin = 0.4f;

        [DisplayName("縮放按鈕單次倍率")]
        [SerializeField]
        private float zoomRatio = 0.15f;

        /// <summary>
        /// The base scroll bound in content units at scale 1; CenterAlign scales it with
        /// currentScale.
        /// </summary>
        [DisplayName("地圖捲動邊界值")]
        [SerializeField]
        private float borderValue = 1900;

        [SerializeField]
        [DisplayName("當前縮放比例")]
        public float currentScale = 1;

        [SerializeField]
        private Transform[] zoomObjects;

        [SerializeField]
        private ZoomMappingSetting[] zoomSettings;

        [SerializeField]
        private ZoomLevel _currentZoomLevel = ZoomLevel.Country;

        private RectTransform _rectTransform;

        private ScrollRect _scrollRect;

        /// <summary>
        /// Only the magnitude of this vector is used, as an icon radius: (100, 100) gives about
        /// 141.42.
        /// </summary>
        [DisplayName("Icon邊界值")]
        [SerializeField]
        private Vector2 borderDistance = new Vector2(100, 100);

        [DisplayName("座標校正")]
        [SerializeField]
        private Vector2 adjust;

        /// <summary>
        /// Set to 1 here and used as an extra factor in SetIconPosition.
        /// </summary>
        private float ratio = 1;

        /// <summary>
        /// Icons positioned by UpdateIcons; the lock statements in RegisterIcon, UnregisterIcon and
        /// UpdateIcons all guard this list.
        /// </summary>
        public List<IMapIcon> icons = new List<IMapIcon>();

        public Action<Vector2> MovePlayerIcon;

        protected override void Awake()
        {
            base.Awake();
            _rectTransform = GetComponent<RectTransform>();
            _scrollRect = GetComponent<ScrollRect>();
        }

        protected override void Start()
        {
            base.Start();
            // Overwrites the serialized value with the ratio of the current screen to 1920×1080;
            // for example, 1280×720 gives about (0.667, 0.667).
            screenSize = new Vector2((float)Screen.width / 1920, (float)Screen.height / 1080);
        }

        /// <summary>
        /// 將數值中心挪Pos值
        /// </summary>
        /// <param name="inGamePosition">誰要挪到中心的點</param>
        public void CenterAlign(Vector3 inGamePosition)
        {
            // World x and z are taken as the map plane, and height is dropped.
            Vector2 pos = new Vector2(inGamePosition.x, inGamePosition.z);
            StartCoroutine(CenterAlign(pos));
        }

        private IEnumerator CenterAlign(Vector2 center)
        {
            // At or below scale 1 the bound is (borderValue + (scale − 1) × 460) × scale, so 0.7
            // gives (1900 − 138) × 0.7 = 1233.4. Above 1 it is scale × borderValue, so 1.3 gives
            // 2470.
            float bounds = borderValue + (currentScale - 1) * 460;
            //隨著縮放變更borderValue
            if (currentScale <= 1)
            {
                bounds *= currentScale;
            }
            else
            {
                bounds = currentScale * borderValue;
            }

            // The content moves opposite to the target and is clamped to ±bounds, then shifted by
            // adjust. At scale 1, a target x of 2000 clamps to −1900.
            float x = Mathf.Clamp(-center.x * currentScale, -bounds, bounds) - (adjust.x);
            float y = Mathf.Clamp(-center.y * currentScale, -bounds, bounds) - (adjust.y);

            _scrollRect.content.localPosition = new Vector2(x, y);

            // Measures how far the scaled target lies beyond the bound. In the example, 2000 −
            // 1900 = 100, which becomes −100 and is sent to MovePlayerIcon; inside the bound it is
            // 0.
            float marginX = Mathf.Abs(center.x * currentScale) - Mathf.Abs(bounds);
            float marginY = Mathf.Abs(center.y * currentScale) - Mathf.Abs(bounds);

            marginX = marginX > 0 ? -marginX : 0;
            marginY = marginY > 0 ? -marginY : 0;

            MovePlayerIcon?.Invoke(new Vector2(marginX, marginY));

            // Icons are repositioned only after the end of the frame, once the new content
            // position has been applied.
            yield return new WaitForEndOfFrame();
            UpdateIcons();
        }

        public void ZoomIn()
        {
            // The limit is checked before the step and ZoomEvent clamps the result, so 1.2 + 0.15
            // = 1.35 ends at 1.3.
            if (currentScale >= zoomScaleMax)
            {
                return;
            }
            ZoomEvent(currentScale + zoomRatio);
        }

        public void ZoomOut()
        {
            if (currentScale <= zoomScaleMin)
            {
                return;
            }
            ZoomEvent(currentScale - zoomRatio);
        }

        public void Zoom(float value)
        {
            ZoomEvent(value);
        }

        private void ZoomEvent(float ratio)
        {
            // Also used by the size slider, whose value is clamped to the same range.
            currentScale = Mathf.Clamp(ratio, zoomScaleMin, zoomScaleMax);

            // Adjust mini-map container scale
            foreach (var item in zoomObjects)
            {
                item.localScale = Vector3.one * currentScale;
            }

            // Adjust other ui elements' visibility based on its requested zoom level
            foreach (var item in zoomSettings)
            {
                // A grid shows only when the scale lies strictly between its scaleMin and
                // scaleMax. If several ranges match, the last one in the array sets the zoom
                // level.
                if (currentScale < item.scaleMax && currentScale > item.scaleMin)
                {
                    item.mapGrid.Show();
                    SetCurrentZoomLevel(item.level);
                }
                else
                {
                    item.mapGrid.Hide();
                }
            }
            // Recentres at the new scale so the bound, the player offset and the icon positions
            // are recomputed.
            CenterAlign(Game.PlayerFSM.Player.transform.position);
        }

        private ZoomLevel GetCurrentZoomLevel()
        {
            return _currentZoomLevel;
        }

        private void SetCurrentZoomLevel(ZoomLevel value)
        {
            _currentZoomLevel = value;
        }

        /// <summary>
        /// Add map icon to MiniMapBrowser's icon cache list
        /// </summary>
        /// <param name="icon">The map icon you want to register with minimap</param>
        public IEnumerator RegisterIcon(IMapIcon icon)
        {
            // A new icon starts outside the viewport with OnExit called. An already registered
            // icon is not added again but is still repositioned after the wait.
            lock (icons)
            {
                if (!icons.Contains(icon))
                {
                    icon.inBrowserViewport = false;
                    icon.OnExit();
                    icons.Add(icon);
                }
            }

            yield return new WaitForEndOfFrame();

            SetIconPosition(icon);
        }

        /// <summary>
        /// Remove map icon from MiniMapBrowser's icon cache list
        /// </summary>
        /// <param name="icon">The map icon you want to unregister from minimap</param>
        public void UnregisterIcon(IMapIcon icon)
        {
            lock (icons)
            {
                if (icons.Contains(icon))
                {
                    icons.Remove(icon);
                }
            }
            // OnExit is called only for an icon that was in the viewport, and the flag is cleared
            // afterwards.
            if (icon.inBrowserViewport)
            {
                icon.OnExit();
                icon.inBrowserViewport = false;
            }
        }

        /// <summary>
        /// Convert map icon's position acoordingly for the content of MiniMapBrowser
        /// </summary>
        public void UpdateIcons()
        {
            lock (icons)
            {
                if (icons.Count > 0)
                {
                    foreach (var icon in icons)
                    {
                        SetIconPosition(icon);
                    }
                }
            }
        }

        /// <summary>
        /// Offsets the icon by its world distance from the player times currentScale and ratio.
        /// Height difference counts toward the distance, and x and z become local x and y.
        /// </summary>
        private void SetIconPosition(IMapIcon icon)
        {
            Vector3 eulerAngles = icon.Position;
            var heroFsm = Game.PlayerFSM.Player.transform.position;
            var newPosition = (eulerAngles - heroFsm) * currentScale * ratio;
            // Offsets at or beyond the radius are pinned to its edge: a difference of (300, 0, 0)
            // at scale 1 is placed at about (141.42, 0).
            if (newPosition.magnitude >= borderDistance.magnitude)
            {
                var calculatedPos = newPosition.normalized * borderDistance.magnitude;
                icon.transform.localPosition = new Vector3(calculatedPos.x, calculatedPos.z, 0);
            }
            else
            {
                icon.transform.localPosition = new Vector3(newPosition.x, newPosition.z, 0);
            }
        }
    }
}
