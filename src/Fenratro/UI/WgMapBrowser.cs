/*
 * A scrollable, zoomable map browser. It projects registered map icons from world coordinates onto
 * the scroll content and moves a cursor button across the view. Every scroll change, zoom or
 * centring pass re-runs UpdateIcons, which repositions each registered icon and fires OnEnter or
 * OnExit only when its in-view flag changes. Zoom scales the zoomObjects and shows the grid of
 * each setting whose scale band contains the new scale. The cursor is moved with ControlMap, which
 * scrolls the map while the cursor sits near an edge. GetMainIcon picks the icon under the cursor,
 * and CenterClick then raises the quest or transfer callback for it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

using Fenratro.Data;

namespace Fenratro.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class WgMapBrowser : UIBlock, IScrollHandler
    {
        /// <summary>
        /// Map-units-to-content factor set in Awake from RealMapSize.y over the content height;
        /// PositionToBrowserViewPort multiplies world coordinates by it.
        /// </summary>
        float ratio = 1;
        [SerializeField]
        Vector2 screenSize = new Vector2(1920, 1080);

        [SerializeField] private Vector2 RealMapSize;        

        [SerializeField]
        private Transform[] zoomObjects;
        [SerializeField]
        float zoomScaleMax = 1.5f;
        [SerializeField]
        float zoomScaleMin = 0.3f;
        [SerializeField]
        public float currentScale = 1.0f;

        [SerializeField]
        ZoomLevel _currentZoomLevel = ZoomLevel.Country;

        [SerializeField]
        ZoomMappingSetting[] zoomSettings;
        /// <summary>
        /// Multiplies each zoom delta before clamping, so a delta of 0.1 changes the scale by 0.2.
        /// </summary>
        float zoomRate = 2;
        [SerializeField]
        public WgButton center;
        [SerializeField]
        Transform browserCenter;
        [SerializeField]
        GameObject tagTarget;
        /// <summary>
        /// Cursor movement in local units per ControlMap call, applied to the raw direction.
        /// </summary>
        float centerSpeed = 20;
        /// <summary>
        /// Maximum viewport-space distance between the cursor and an icon for GetMainIcon to pick
        /// that icon.
        /// </summary>
        float centerDetectRadius = 0.05f;
        /// <summary>
        /// Normalized scroll step per ControlMap call while the cursor is at an edge; computed once
        /// in Awake, so later zooms do not change it.
        /// </summary>
        float scrollSpeed;
        /// <summary>
        /// Shared by UpdateIcons, Register/UnregisterIcon and GetMainIcon, each of which takes a
        /// lock on this list while reading or changing it.
        /// </summary>
        public List<IMapIcon> icons = new List<IMapIcon>();
        ScrollRect _scrollRect;
        RectTransform _rectTransform;
        /// <summary>
        /// Set only by GetMainIcon; CenterClick acts on it, so GetMainIcon must run first.
        /// </summary>
        WgMapIcon mainIcon;
        public Action<string> showTransferEvent;
        public Action<string> showQuestEvent;

        public event Action<ZoomLevel> OnZoomLevelChanged;

        public Vector2 centerPosition { get; set; }

        protected override void Awake() {

            base.Awake();

            _rectTransform = GetComponent<RectTransform>();
            _scrollRect = GetComponent<ScrollRect>();

            _scrollRect.onValueChanged.AddListener(vec => UpdateIcons());

            // Example: a RealMapSize.y of 2000 and a content height of 1000 give a ratio of 2, so
            // a world x of 100 at scale 1 lands 200 units from the content origin.
            ratio = RealMapSize.y / _scrollRect.content.rect.size.y;
            // At the default scale of 1 this is 0.03 * 0.3 = 0.009 normalized units per step.
            scrollSpeed = 0.03f * (0.3f / currentScale);  

            centerPosition = center.transform.position;
            // Zero delta applies the serialized currentScale to the zoom objects and grids and
            // sets the initial zoom level without changing the scale.
            Zoom(0);
        }

        protected override void Start()
        {
            center.Confrim.DownEvent.AddListener(CenterClick);
            // Replaces the serialized value with the screen's scale relative to 1920x1080; from
            // here on SetIconPosition multiplies icon local positions by its x component.
            screenSize = new Vector2(Screen.width / 1920.0f, Screen.height / 1080.0f);

        }

        protected override void OnDestroy()
        {
            _scrollRect.onValueChanged.RemoveAllListeners();
        }
        //======================================================================


        //======================================================================
        #region Cursor
        public IEnumerator RegisterIcon(IMapIcon icon)
        {
            // Must be run through StartCoroutine. A new icon starts hidden and out of view, so its
            // first in-view pass triggers OnEnter. A duplicate is not added again but is still
            // positioned after the frame ends.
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
        /// Removes the icon and hides it if it was showing, so a later re-register starts from a
        /// hidden state.
        /// </summary>
        public void UnregisterIcon(IMapIcon icon)
        {
            lock (icons)
            {
                if (icons.Contains(icon))
                {
                    icons.Remove(icon);
                }
            }
            if (icon.inBrowserViewport)
            {
                icon.OnExit();
                icon.inBrowserViewport = false;
            }
        }

        //檢查是否有進入scrollRect的view port
        public void UpdateIcons() {
            // Called for every scroll-rect value change as well as after zoom and centring.
            lock (icons)
            {
                if (icons.Count > 0)
                {
                    foreach (IMapIcon i in icons)
                    {
                        SetIconPosition(i);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the icon's world position to a browser point, makes it relative to the viewport
        /// pivot, and tests it against the viewport rect. Icons inside are moved there and scaled
        /// by the screen factor. OnEnter and OnExit fire only on a change of the inViewport flag,
        /// so repeated passes do not re-toggle them.
        /// </summary>
        void SetIconPosition(IMapIcon icon)
        {
            Vector2 iconPosGlobal = PositionToBrowserViewPort(icon.Position);
            Vector2 iconPosLocal = iconPosGlobal - new Vector2(_scrollRect.viewport.position.x, _scrollRect.viewport.position.y);
            if (_scrollRect.viewport.rect.Contains(iconPosLocal))
            {
                icon.transform.position = iconPosGlobal;
                icon.transform.localPosition *= screenSize.x;

                if (!icon.inBrowserViewport)
                {
                    icon.OnEnter();
                }
                icon.inBrowserViewport = true;
            }
            else
            {
                if (icon.inBrowserViewport)
                {
                    icon.OnExit();
                }
                icon.inBrowserViewport = false;
            }
        }

        /// <summary>
        /// Reads world x and z as map x and y, scales by ratio and zoom, then offsets by the
        /// content's parent position plus the content's local scroll offset.
        /// </summary>
        Vector2 PositionToBrowserViewPort(Vector3 inGamePosition)
        {
            Vector2 position = new Vector2(inGamePosition.x, inGamePosition.z);
            position *= ratio * currentScale;
            position.x += _scrollRect.content.parent.position.x + _scrollRect.content.localPosition.x;
            position.y += _scrollRect.content.parent.position.y + _scrollRect.content.localPosition.y;
            return position;
        }

        Vector3 ViewPortToPosition(Vector2 mapPostion)
        {
            mapPostion.x -= _scrollRect.content.localPosition.x + _scrollRect.content.parent.position.x;
            mapPostion.y -= _scrollRect.content.localPosition.y - _scrollRect.content.parent.position.y;
            return mapPostion / (ratio * currentScale);
        }
        #endregion Cursor
        //======================================================================
        #region Zoom
        public void Zoom(float delta)
        {
            // The normalized scroll position is read before the rescale so it can be blended with
            // the position the scroll rect reports afterwards.
            Vector2 normalized_start_pos = _scrollRect.normalizedPosition;
            // Example: a scale of 1.4 with a delta of 0.1 gives 1.6, which is clamped to the 1.5
            // maximum.
            currentScale = Mathf.Clamp(currentScale + delta * zoomRate, zoomScaleMin, zoomScaleMax);
            foreach (var item in zoomObjects)
                item.localScale = Vector3.one * currentScale;
            // Band bounds are exclusive. When several bands contain the scale, each one's grid is
            // shown and the level of the last matching setting stays current. OnZoomLevelChanged
            // is raised on every Zoom call for each matching band, even when the level is
            // unchanged.
            foreach (var setting in zoomSettings)
            {
                if (currentScale < setting.scaleMax && currentScale > setting.scaleMin)
                {
                    setting.mapGrid.Show();
                    SetCurrentZoomLevel(setting.level);
                }
                else
                    setting.mapGrid.Hide();
            }

            // The scroll position is averaged between before and after the rescale and clamped to
            // 0..1 before the icons are refreshed.
            Vector2 normalized_end_pos = _scrollRect.normalizedPosition;
            Vector2 normalized_center_pos = (normalized_start_pos + normalized_end_pos) * 0.5f;
            _scrollRect.normalizedPosition = new Vector2(Mathf.Clamp(normalized_center_pos.x, 0, 1), Mathf.Clamp(normalized_center_pos.y, 0, 1));
            UpdateIcons();
        }

        /// <summary>
        /// Wheel delta is scaled by the frame time, so the zoom speed depends on frame rate as well
        /// as wheel motion.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            Zoom(eventData.scrollDelta.y * Time.deltaTime);
        }

        //內部協程的執行
        IEnumerator CenterAlign(Vector2 center)
        {
            // Moves the content by the gap between the point and the content parent's position, so
            // the point lands there; icons are refreshed after the frame ends so the new layout is
            // used.
            Vector3 offsetPos = _scrollRect.content.parent.position - new Vector3(center.x, center.y);
            _scrollRect.content.localPosition += offsetPos;
            yield return new WaitForEndOfFrame();
            UpdateIcons();
        }

        /// <summary>
        /// 讓指定座標在畫面中心
        /// </summary>
        /// <param name="inGamePosition">遊戲場景中的座標</param>
        public void CenterAlign(Vector3 inGamePosition)
        {
            // Projects with the current scale and scroll, so the result depends on the state at
            // the moment of the call.
            Vector2 point = PositionToBrowserViewPort(inGamePosition);
            StartCoroutine(CenterAlign(point));
        }

        #endregion Zoom
        //======================================================================
        #region Center Control
        ZoomLevel GetCurrentZoomLevel()
        {
            return _currentZoomLevel;
        }

        /// <summary>
        /// Raises the event on every call, without comparing against the previous level.
        /// </summary>
        void SetCurrentZoomLevel(ZoomLevel value)
        {
            _currentZoomLevel = value;
            OnZoomLevelChanged?.Invoke(_currentZoomLevel);
        }

        /// <summary>
        /// 移動中心游標，到達邊緣時捲動地圖
        /// </summary>
        /// <param name="diretion">移動方向</param>
        public void ControlMap(Vector2 diretion)
        {
            // The edge tests use the cursor position before this call's move. Within 10 units of
            // any edge, the matching direction component scrolls the map; for example, a direction
            // of (1,0) at xMax-5 adds 0.009 to the normalized x.
            Vector3 position = center.transform.localPosition;
            Vector2 currentNormalized = _scrollRect.normalizedPosition;
            if (position.x <= (_rectTransform.rect.xMin + 10)) currentNormalized.x += diretion.x * scrollSpeed;
            if (position.x >= (_rectTransform.rect.xMax- 10)) currentNormalized.x += diretion.x * scrollSpeed;
            if (position.y >= (_rectTransform.rect.yMax - 10)) currentNormalized.y += diretion.y * scrollSpeed;
            if (position.y <= (_rectTransform.rect.yMin + 10)) currentNormalized.y += diretion.y * scrollSpeed;
            // The cursor moves 20 units per unit of direction and is then clamped to the browser
            // rect, so it can reach the edge zone but never leave the rect.
            center.transform.localPosition += (Vector3)diretion * centerSpeed;
            center.transform.localPosition = new Vector3(Mathf.Clamp(center.transform.localPosition.x, _rectTransform.rect.xMin , _rectTransform.rect.xMax ), Mathf.Clamp(center.transform.localPosition.y,  _rectTransform.rect.yMin  ,  _rectTransform.rect.yMax ), 0);
            _scrollRect.normalizedPosition = new Vector2(Mathf.Clamp(currentNormalized.x, 0, 1), Mathf.Clamp(currentNormalized.y, 0, 1));
        }

        /// <summary>
        /// Acts only on an active mainIcon, passing its name text. Quest icons raise showQuestEvent
        /// and teleporters raise showTransferEvent; other icon types do nothing.
        /// </summary>
        public void CenterClick()
        {
            if (mainIcon != null && mainIcon.gameObject.activeSelf)
            {
                switch (mainIcon.iconType)
                {
                    case QuestMapIconType.Quest:
                        showQuestEvent?.Invoke(mainIcon.NameText.text);
                        break;
                    case QuestMapIconType.Teleporter:
                        showTransferEvent?.Invoke(mainIcon.NameText.text);
                        break;
                }
            }
        }

        /// <summary>
        /// 找出中心游標下的圖示
        /// </summary>
        public void GetMainIcon()
        {
            // Cleared first, so no match leaves it null. The first in-view WgMapIcon in list order
            // within centerDetectRadius wins, even when a later one is closer.
            mainIcon = null;
            Vector2 centerViewport = Camera.main.ScreenToViewportPoint(center.transform.position);
            lock (icons)
            {
                foreach (var icon in icons)
                {
                    if (icon.inBrowserViewport && icon is WgMapIcon mapIcon
                        && Vector2.Distance(Camera.main.ScreenToViewportPoint(mapIcon.transform.position), centerViewport) <= centerDetectRadius)
                    {
                        mainIcon = mapIcon;
                        break;
                    }
                }
            }
        }

        public void ResetCenter()
        {
            center.transform.localPosition = new Vector3(0, 0, 0);
        }

        Vector2 BrowserCenterPosition
        {
            get { return browserCenter.localPosition; }
        }

        /// <summary>
        /// Moves tagTarget onto the cursor and reads its local position in its parent, mapping UI
        /// x/y back into world x/z with y set to 0.
        /// </summary>
        public Vector3 GetMapPosition()
        {
            tagTarget.transform.position = center.transform.position;
            Vector3 position = tagTarget.transform.localPosition;
            return new Vector3(position.x, 0, position.y);
        }
        #endregion Center
        //======================================================================
    }

    /// <summary>
    /// One zoom band: its grid is shown and its level becomes current while the scale lies strictly
    /// between scaleMin and scaleMax.
    /// </summary>
    [Serializable]
    class ZoomMappingSetting
    {
        public ZoomLevel level;
        public float scaleMin;
        public float scaleMax;
        public WgMapGrid mapGrid;
    }
}
