/*
 * A map info entry button that shows a name and icon plus content that depends on the kind of
 * data. Quest data adds a description and one sub-quest row per sub-quest. Teleporter data adds a
 * transfer button wired to move the player there. Every SetData first calls CleanData, which hides
 * the optional parts, clears the texts and button listeners and destroys existing sub-quest rows.
 * Confirm, select and deselect events registered in Start forward to the public callbacks and
 * scale the entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data;
using DG.Tweening;

namespace Fenratro.UI
{
    public class WgMapInfo : WgButton
    {
        [DisplayName("名稱")]
        [SerializeField]
        public Text NameText;

        [DisplayName("描述")]
        [SerializeField]
        private Text DescriptionText;

        [DisplayName("傳送按鈕")]
        [SerializeField]
        private Button TransferButton;        

        [DisplayName("Icon圖示")]
        [SerializeField]
        public Image IconImage;        

        [SerializeField]
        private float defaultValue = 1;

        [SerializeField]
        private float enterValue = 1.2f;

        [SerializeField]
        private float time = 0.5f;

        [SerializeField]
        [DisplayName("子任務區域的 Game Object")]
        private GameObject QuestScrollView;

        [DisplayName("子任務掛載的 Transform")]
        [SerializeField]
        private Transform SubQuestsParent;

        [SerializeField]
        [DisplayName("子任務的 Prefab")]
        private WgSubQuest SubQuestPrefab;

        /// <summary>
        /// 是否在browser的檢視範圍裡
        /// </summary>
        public bool inBrowserViewport { get; set; }

        /// <summary>
        /// 頭像icon位置
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// 點擊時的事件
        /// </summary>
        public Action<WgMapInfo> onClickEvent;
        public Action onSelectEvent;
        public Action onDeselectEvent;
        public Action onDestroy;


        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            // Wiring is done in Start, so presses before Start do not reach onClickEvent.
            Confrim.DownEvent.AddListener(OnClick);
            SelectEvent.AddListener(OnSelect);
            DeselectEvent.AddListener(OnDeselect);
        }

        protected override void OnDestroy()
        {
            // The callback runs before the base teardown, while the object's fields are still
            // readable.
            onDestroy?.Invoke();
            base.OnDestroy();
        }

        //由Browser
        //======================================================================
        #region Browser
        //進入Browser檢視範圍時
        public void OnEnter()
        {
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
        private void OnClick()
        {
            onClickEvent?.Invoke(this);
        }

        //滑鼠游標掠過時
        private void OnSelect()
        {
            // The callback runs first, then the entry is drawn on top and tweened to 1.2 times
            // size over 0.5 seconds.
            onSelectEvent?.Invoke();
            transform.SetAsLastSibling();
            transform.DOScale(enterValue, time);

        }

        //滑鼠游標離開時
        private void OnDeselect()
        {
            onDeselectEvent?.Invoke();
            transform.DOScale(defaultValue, time);
        }
        #endregion Pointer
        //======================================================================


        public void SetData<T>(T data, Sprite sprite) where T : IMapInfoBase
        {
            IconImage.sprite = sprite;
            // Sizes the icon to the sprite's pixel rect; a null sprite would throw here.
            IconImage.rectTransform.sizeDelta = sprite.rect.size;
            SetData(data);
        }

        /// <summary>
        /// 設定資料
        /// </summary>
        /// <param name="data">任務資料</param>
        public void SetData<T>(T data) where T : IMapInfoBase
        {
            // Clears first so nothing from an earlier entry carries over: old sub-quest rows,
            // teleport listeners and texts.
            CleanData();
            Position = data.Position;
            if (NameText != null)
            {
                NameText.text = data.Name;
                NameText.gameObject.SetActive(true);
            }
            
            // Kinds are tested in order, so data that implements more than one interface takes
            // only the first matching branch. The area and player branches set nothing beyond the
            // name.
            if (data is IQuestInfo)
            {
                var questInfo = data as IQuestInfo;

                if (DescriptionText != null)
                {
                    DescriptionText.text = questInfo.Desc;
                    DescriptionText.gameObject.SetActive(true);
                }

                if (SubQuestsParent != null && SubQuestPrefab != null)
                {
                    if (questInfo.GetSubQuests() != null && questInfo.GetSubQuests().Count > 0)
                    {

                        foreach (var sub in questInfo.GetSubQuests())
                        {
                            // New rows sit beside the old ones until the end of the frame, because
                            // Destroy in CleanData is deferred.
                            var instance = Instantiate(SubQuestPrefab, SubQuestsParent, false);
                            instance.SetData(sub);
                        }                        
                    }
                }

                if(QuestScrollView != null)
                {
                    QuestScrollView.gameObject.SetActive(true);
                }

            }
            else if (data is IAreaInfo)
            {

            }
            else if (data is IPlayerInfo)
            {
                
            }
            else if (data is ITeleporterInfo)
            {
                var info = data as ITeleporterInfo;

                if(TransferButton != null)
                {
                    // The button is shown even when the teleporter is unavailable, but is not
                    // interactable then. The listener added here is removed by the next CleanData.
                    TransferButton.interactable = info.isAvailable;

                    TransferButton.onClick.AddListener(() => {
                        info.MoveHere();
                    });

                    TransferButton.gameObject.SetActive(true);
                }
            }
        }

        //清除資料
        public void CleanData()
        {
            if (NameText != null)
            {
                NameText.gameObject.SetActive(false);
                NameText.text = string.Empty;
            }
            
            if (DescriptionText != null)
            {
                DescriptionText.gameObject.SetActive(false);
                DescriptionText.text = string.Empty;
            }
            
            if (TransferButton != null)
            {
                TransferButton.gameObject.SetActive(false);
                TransferButton.onClick.RemoveAllListeners();
            }
            if (QuestScrollView != null)
                QuestScrollView.gameObject.SetActive(false);

            if (SubQuestsParent != null)
            {
                // The count is captured before the loop. Destroy takes effect only after the
                // frame, so the child indexes stay valid while the loop runs.
                int childCount = SubQuestsParent.childCount;
                if (childCount > 0)
                {
                    for (int i = 0; i < childCount; i++)
                    {
                        Destroy(SubQuestsParent.GetChild(i).gameObject);
                    }
                }
            }
        }
    }
}
