/*
 * A map icon button that WgMapBrowser positions and shows or hides through OnEnter and OnExit. It
 * also scales up and comes to the front on pointer select. SetData fills the type, parent id,
 * name, sprite and world position used by the browser, hiding the name for quests and the image
 * for areas. SetTracked swaps between the normal and tracked images.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Fenratro.Data;

namespace Fenratro.UI
{
    /// <summary>
    /// 地图上的iconbutton
    /// </summary>
    public class WgMapIcon : WgButton, IMapIcon
    {
        [DisplayName("圖示類型")]
        public QuestMapIconType iconType;

        [DisplayName("父任務ID")]
        public string parentQuestID;

        [DisplayName("名稱")]
        [SerializeField]
        public Text NameText;

        [SerializeField]
        [DisplayName("Icon預設的大小")]
        private float defaultValue = 1;

        [SerializeField]
        [DisplayName("Icon選擇時的大小")]
        private float enterValue = 1.2f;

        [SerializeField]
        [DisplayName("Icon追蹤圖示")]
        public Image trackedImage;

        [SerializeField]
        [DisplayName("Icon圖示")]
        public Image normalImage;

        [SerializeField]
        [DisplayName("Icon動畫時間")]
        private float time = 0.5f;

        /// <summary>
        /// 是否在browser的檢視範圍裡
        /// </summary>
        public bool inBrowserViewport { get; set; }

        /// <summary>
        /// 頭像icon位置
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// 任務ID
        /// </summary>
        public string QuestId;

        public Action onSelect;
        public Action onDeselect;
        public Action onClick;

        

        /// <summary>
        /// Sets the image's world rotation around z to the angle, replacing any earlier rotation.
        /// </summary>
        public void SetImageRotation(float angle)
        {
            normalImage.transform.rotation = Quaternion.Euler(0, 0, angle);
        }

        /// <summary>
        /// Exactly one of the two images is active after each call.
        /// </summary>
        public void SetTracked(bool isTracked)
        {
            if (isTracked)
            {
                normalImage.gameObject.SetActive(false);
                trackedImage.gameObject.SetActive(true);
                
            }
            else
            {
                normalImage.gameObject.SetActive(true);
                trackedImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only Quest and Area change visibility here. Teleporter and other types keep both the
        /// name and the image shown. The browser later reads Position to project the icon.
        /// </summary>
        public void SetData<T>(string parentId, T data, Sprite sprite, QuestMapIconType type) where T : IMapInfoBase
        {
            iconType = type;
            parentQuestID = parentId;

            bool isShowName = true;
            bool isShowNormalImage = true;

            switch (type)
            {
                case QuestMapIconType.Quest:
                    isShowName = false;
                    break;
                case QuestMapIconType.Teleporter:
                    break;
                case QuestMapIconType.Area:
                    isShowNormalImage = false;
                    break;
                default:
                    break;
            }


            if (NameText != null)
            {
                NameText.text = data.Name;
                NameText.gameObject.SetActive(isShowName);
            }

            if (normalImage != null)
            {
                normalImage.sprite = sprite;
                normalImage?.gameObject.SetActive(isShowNormalImage);
            }

            if (Position != Vector3.zero)
                Position = Vector3.zero;
            Position = data.Position;
        }

        /// <summary>
        /// Sets the same fields without changing the active state of the name or the image, so it
        /// keeps whatever visibility an earlier SetData left.
        /// </summary>
        public void SetData(string parentId, string name, Vector3 position, Sprite sprite, QuestMapIconType type)
        {
            iconType = type;
            parentQuestID = parentId;
            Position = position;

            if (NameText != null)
            {
                NameText.text = name;
            }

            if (normalImage != null)
            {
                normalImage.sprite = sprite;
            }
        }
        //======================================================================

        //由Browser呼叫，用以觸發開啟/關閉事件
        #region Browser
        //進入Browser檢視範圍時
        public void OnEnter()
        {
            // Deactivating the whole object also hides its children while it is out of view.
            gameObject.SetActive(true);
        }

        //離開Browser檢視範圍時
        public void OnExit()
        {
            gameObject.SetActive(false);
        }
        #endregion
        //======================================================================

        //滑鼠介接
        #region Pointer
        //滑鼠游標掠過時
        public void OnSelect()
        {
            // Drawn last among its siblings so the enlarged icon is on top, then tweened to 1.2
            // times size over 0.5 seconds.
            transform.SetAsLastSibling();
            transform.DOScale(enterValue, time);
            onSelect?.Invoke();
        }

        //滑鼠游標離開時
        public void OnDeselect()
        {
            transform.DOScale(defaultValue, time);
            onDeselect?.Invoke();
        }

        public void OnClick()
        {
            onClick?.Invoke();
        }
        #endregion Pointer
        //======================================================================
    }
}
