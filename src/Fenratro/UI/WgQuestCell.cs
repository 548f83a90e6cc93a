/*
 * One row in the quest list. It shows the quest name, an importance icon picked by index, a
 * tracked marker and a new-quest hint. Confirm, select and deselect events are wired in Awake and
 * removed in OnDestroy. Selecting asks the owner to scroll to the row, enlarges the name and moves
 * a shared highlight image onto the row. Deselecting shrinks the name and parks the highlight at a
 * far-off position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class WgQuestCell : WgButton
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        [DisplayName("任務ID")]
        [SerializeField]
        public string id { get; set; }

        [SerializeField]
        [DisplayName("任務名稱文字欄位")]
        private Text nameText;

        [SerializeField]
        private int defSize = 25;
        [SerializeField]
        private int enterSize = 28;

        [SerializeField]
        [DisplayName("OnSelect時的圖")]
        private Image selectImage;

        /// <summary>
        /// Where the highlight is placed on deselect; it is a world position, so it works only as
        /// long as that point is outside the visible canvas.
        /// </summary>
        private Vector2 defaultPosition = new Vector2(5000, 5000);

        #region 大小關係
        [SerializeField]
        [DisplayName("追蹤的圖片欄位")]
        private Image tractedImage;

        [DisplayName("追蹤圖示Sprite")]
        [SerializeField]
        private Sprite tractedSprite;

        [DisplayName("任務重要程度圖片欄位")]
        [SerializeField]
        private Image importanceImage;

        [SerializeField]
        [DisplayName("任務重要程度圖示Sprite")]
        private List<Sprite> importanceSprites;
        

        [SerializeField]
        [DisplayName("新任務提示")]
        private Image newQuestHintImage;

        [DisplayName("新任務提示文字")]
        [SerializeField]
        private Text newQuestHintText;
        #endregion

        /// <summary>
        /// Declared but not filled anywhere in this class.
        /// </summary>
        private List<WgMapIcon> mapQuestIcons;

        public Action<string> MarkTrackedQuest;
        public Action onClick;
        public Action onSelect;
        public Action onDeselect;
        public Action<Vector3> needScroll;
        private bool isTracked;

        /// <summary>
        /// Listeners are added here and removed one for one in OnDestroy, so each event reaches a
        /// row at most once.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Confrim.DownEvent.AddListener(Click);
            SelectEvent.AddListener(OnSelect);
            DeselectEvent.AddListener(Deselect);
        }

        protected override void OnDestroy()
        {
            Confrim.DownEvent.RemoveListener(Click);
            SelectEvent.RemoveListener(OnSelect);
            DeselectEvent.RemoveListener(Deselect);
        }

        //======================================================================
        #region Quest
        //======================================================================
        public void Initialized(string id, string questName,  int importance, bool isTracked)
        {
            this.id = id;

            string name = string.Empty;

            name = questName;

            nameText.text = name;

            // An importance below the sprite count picks that sprite, and a null entry hides the
            // image. An importance of Count or more logs an error and leaves the previous image
            // and sprite in place.
            if (importanceSprites.Count > importance)
            {
                var sprite = importanceSprites[importance];
                importanceImage.sprite = sprite;
                importanceImage.gameObject.SetActive(sprite != null);
            }
            else
            {
                Logger.LogError("任務" + id + "的主/支線文本設定值有誤");
            }
            this.isTracked = isTracked;
            // Only the marker's visibility follows the flag; its sprite changes in Click.
            MarkQuest(isTracked);
        }

        /// <summary>
        /// 设置此任务项是否能被玩家选择
        /// </summary>
        /// <param name="active"></param>
        public void SetCellActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void SetAsNewQuest(bool isNew)
        {
            newQuestHintImage.gameObject.SetActive(isNew);
        }

        public void SetNewQuestText(string text)
        {
            newQuestHintText.text = text;
        }

        public void SetTextColor(Color color)
        {
            nameText.color = color;
        }

        /// <summary>
        /// 标记选中任务
        /// </summary>
        /// <param name="state"></param>
        public void MarkQuest(bool state)
        {
            tractedImage.gameObject.SetActive(state);
        }
        #endregion Quest
        //======================================================================
        #region Event
        //======================================================================
        public void OnSelect()
        {
            // The owner gets the row's world position first so the list can scroll before the
            // highlight is moved onto the row.
            needScroll?.Invoke(transform.position);
            nameText.fontSize = enterSize;
            // The highlight moves to this row's current world position, so selecting another row
            // moves the same image.
            selectImage.transform.position = transform.position;
            onSelect?.Invoke();
        }

        public void Deselect()
        {
            nameText.fontSize = defSize;
            selectImage.transform.position = defaultPosition;
            onDeselect?.Invoke();
        }

        public void Click()
        {
            // Click always sets the tracked sprite but does not change the marker's visibility;
            // MarkQuest controls whether it shows.
            tractedImage.sprite = tractedSprite;
            onClick?.Invoke();
        }
        #endregion Event
        //======================================================================
    }
}
