/*
 * Shows quest notifications one at a time with a fade-in, hold and fade-out sequence. Main quest
 * messages wait in a FIFO queue. A side quest message whose parent is the one on show updates the
 * side widgets and restarts the running sequence; any other side message waits in sidesQuest until
 * its parent group is shown. DoNext picks the next message, fills the side widgets, sets the texts
 * and starts the tween, and OnEnded clears the busy flag and calls DoNext again, chaining until
 * nothing is left. WgQuestMsg repeats this flow for quest ids added to a list, and hides itself
 * when done.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.UI;
using Fenratro.Utility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 這是右上任務narrow的用法
    /// 須一個一個產生顯示
    /// 但舊的要最快顯示
    /// 例如
    /// 在顯示時 出來ㄧ個任務 需最快消失
    /// 並將新的顯示在當前子任務
    /// </summary>
    public class UIQuestMessage : UIForm
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private Text textTitle;

        [SerializeField]
        private Text textName;

        /// <summary>
        /// Holds main quest messages, shown in arrival order.
        /// </summary>
        private Queue<Events.UIQuestMessageArgs> queue = new Queue<Events.UIQuestMessageArgs>();

        [SerializeField]
        private Transform parent;
        [SerializeField]
        private WgSideQuest[] wgSides;

        /// <summary>
        /// Holds side quest messages waiting for their parent group to be displayed.
        /// </summary>
        List<UIQuestMessageArgs> sidesQuest = new List<UIQuestMessageArgs>();

        [Header("Fade時間")]
        [SerializeField]
        const float FadeInOutTime = 1f;

        [Header("持續時間")]
        [SerializeField]
        float StayTime = 3f;

        /// <summary>
        /// True while a sequence is playing; DoNext returns at once while it is set.
        /// </summary>
        bool isDoing;

        const float Full = 1f;

        const float Empty = 0f;

        [SerializeField]
        float nextTime;

        /// <summary>
        /// The parent quest whose group is on show. Awake and OnEnded reset it to a new QuestItem
        /// rather than null.
        /// </summary>
        QuestItem questParent;

        Sequence sequence;

        /// <summary>
        /// The next free slot in wgSides for a side quest that arrives during display.
        /// </summary>
        int indexWg = 0;

        protected override void Awake()
        {
            base.Awake();
            questParent = new QuestItem();
            // Replaces the serialized array with the WgSideQuest components found under parent.
            wgSides = parent.GetComponentsInChildren<WgSideQuest>();
        }

        /// <summary>
        /// 顯示任務通知
        /// </summary>
        public void SetMessage(Events.UIQuestMessageArgs arg)
        {
            //當是主線任務時進隊列依序顯示完成出現完成、開始及隱藏完成任務
            if (arg.Quest.Type == QuestType.Main)
            {
                queue.Enqueue(arg);

            }
            //當是支線完成且parent相同時
            else if (questParent == arg.Quest.Parent)
            {
                // Looks for a widget already showing this quest; if none does, the quest takes the
                // slot at indexWg, which must stay below wgSides.Length.
                bool isInit = false;
                foreach (var item in wgSides)
                {
                    //若是舊任務更新狀態
                    if (item.Questitem != null && item.Questitem == arg.Quest)
                    {
                        isInit = true;
                        item.UpdateTip(arg.Quest);
                        break;
                    }
                }

                //為新增的更新並移動wg
                if (isInit == false)
                {
                    wgSides[indexWg].UpdateTip(arg.Quest);
                    indexWg++;
                }

                //重開展示
                sequence.Restart();

                //不做佇列及下次

                //右上完成訊息的顯示以一次一個方式刷新完
            }
            //當支線及非主線
            else
            {
                sidesQuest.Add(arg);

                //進隊列依序顯示完成出現完成、開始及隱藏完成任務
            }

            // Starts a display only if none is running; otherwise the message waits for OnEnded.
            DoNext();
        }

        private void WgSidesUpdate(QuestItem parent)
        {
            // Hides every widget, then fills slots 0 to n − 1 with the waiting side messages of
            // this parent and removes them from sidesQuest. For example, three waiting with parent
            // P and one with Q fill three widgets, set indexWg to 3 and leave Q's message waiting.
            // n must not exceed wgSides.Length.
            wgSides.ForEach(item =>
            {
                item.gameObject.SetActive(false);
            });
            var sideMsgEvent = sidesQuest.FindAll(item => item.Quest.Parent == parent);
            for (int i = 0; i < sideMsgEvent.Count; i++)
            {
                wgSides[i].UpdateTip(sideMsgEvent[i].Quest);
            }
            indexWg = sideMsgEvent.Count;
            foreach (var item in sideMsgEvent)
            {
                sidesQuest.Remove(item);
            }
        }

        private void DoNext()
        {
            if (isDoing)
            {
                return;
            }
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            // When nothing is queued or waiting, the form closes.
            if (queue.Count <= 0 && sidesQuest.Count <= 0)
            {
                Close();
                return;
            }

            indexWg = 0;
            isDoing = true;
            UIQuestMessageArgs item = null;
            //先進正序結束過後進倒序
            if (queue.Count > 0)
            {
                item = queue.Dequeue();
                questParent = item.Quest;
                WgSidesUpdate(item.Quest);
            }
            else if (sidesQuest.Count > 0)
            {
                item = sidesQuest[0];
                indexWg++;
                questParent = item.Quest.Parent;
                WgSidesUpdate(item.Quest.Parent);
            }
            else
            {
                return;
            }

            canvasGroup.alpha = Empty;

            // The event type is formatted as three digits, so 2 looks up "QuestEventType002"; a
            // missing entry leaves the title null.
            var numStr = ((int)item.Type).ToString("000");
            var state = Game.Data.Get<StringTableItem>("QuestEventType" + numStr);
            if (item.Quest.Type == QuestType.Main)
            {
                textName.text = item.Quest.Name;
            }
            else
            {
                // Side messages always use the "QuestEventType004" title and show the parent
                // quest's name.
                state = Game.Data.Get<StringTableItem>("QuestEventType004");
                textName.text = item.Quest.Parent?.Name;
            }
            textTitle.text = state?.StringValue;

            TweentStart();
        }

        private void TweentStart()
        {
            sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            // Fades in over 2 × FadeInOutTime = 2 s, holds for StayTime = 3 s and fades out over 1
            // s: 6 s in total, then OnEnded.
            sequence.Append(canvasGroup.DOFade(Full, FadeInOutTime * 2));
            sequence.AppendInterval(StayTime);
            sequence.Append(canvasGroup.DOFade(Empty, FadeInOutTime));
            sequence.OnComplete(OnEnded);
        }

        private void OnEnded()
        {
            // Clears the display state before DoNext so the next message starts with empty side
            // slots.
            questParent = new QuestItem();
            isDoing = false;
            indexWg = 0;
            DoNext();
        }

    }

    #region questMsg事件

    /// <summary>
    /// A generic message widget base: AddMsg only enqueues, and subclasses override DoNext and
    /// SetData to present the queue.
    /// </summary>
    public class WgMsgBase<T> : UIWidget
    {
        protected Queue<T> queue = new Queue<T>();

        protected Sequence sequence;

        #region 共用事件

        public virtual void Clear()
        {
            queue.Clear();
        }

        public virtual void AddMsg(T args)
        {
            queue.Enqueue(args);
        }

        /// <summary>
        /// 表示表演的表現
        /// </summary>
        protected virtual void SetData()
        {
        }

        protected virtual void DoNext()
        {
        }

        #endregion 共用事件
    }

    /// <summary>
    /// Reacts to quest ids added to an event-based list with the same grouping as UIQuestMessage,
    /// but it holds QuestItem objects and calls Hide when it runs out of messages.
    /// </summary>
    public class WgQuestMsg : WgMsgBase<QuestItem>
    {
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private Text textTitle;

        [SerializeField]
        private Text textName;

        [SerializeField]
        private Transform parent;
        [SerializeField]
        private WgSideQuest[] wgSides;

        bool isDoing;

        List<QuestItem> sidesQuest = new List<QuestItem>();

        [Header("Fade時間")]
        [SerializeField]
        private const float FadeInOutTime = 1f;

        [Header("持續時間")]
        [SerializeField]
        private const float StayTime = 3f;

        private const float Full = 1f;
        private const float Empty = 0f;

        [SerializeField]
        private float nextTime;

        private QuestItem questParent;

        private int indexWg = 0;

        protected override void Start()
        {
            // Collects the side widgets from under parent in Start, replacing the serialized
            // array.
            wgSides = parent.GetComponentsInChildren<WgSideQuest>();
        }

        public void ListItemAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
        {
            foreach (var itemId in e.Items)
            {
                // Ids with no QuestItem in Game.Data are skipped.
                var questItemAdd = Game.Data.Get<QuestItem>(itemId);
                if (questItemAdd != null)
                {
                    //當是主線任務時進隊列依序顯示完成出現完成、開始及隱藏完成任務
                    if (questItemAdd.Type == QuestType.Main)
                    {
                        AddMsg(questItemAdd);
                    }
                    //當是支線完成且parent相同時
                    else if (isDoing && questParent == questItemAdd.Parent)
                    {
                        bool isInit = false;
                        foreach (var item in wgSides)
                        {
                            //若是舊任務更新狀態
                            if (item.Questitem != null
                                            && item.Questitem == questItemAdd)
                            {
                                isInit = true;
                                item.UpdateTip(questItemAdd);
                                break;
                            }
                        }

                        //為新增的更新並移動wg
                        if (isInit == false)
                        {
                            wgSides[indexWg].UpdateTip(questItemAdd);
                            indexWg++;
                        }

                        //重開展示
                        sequence.Restart();

                        //不做佇列及下次

                        //右上完成訊息的顯示以一次一個方式刷新完
                    }
                    //當支線及非主線
                    else
                    {
                        sidesQuest.Add(questItemAdd);

                        //進隊列依序顯示完成出現完成、開始及隱藏完成任務
                    }
                }
            }

            // Called once for the whole batch of added ids, not once per id.
            DoNext();
        }

        protected override void DoNext()
        {
            if (isDoing)
            {
                return;
            }
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            //進隊列依序顯示完成出現完成、開始及隱藏完成任務
            if (queue.Count <= 0 && sidesQuest.Count <= 0)
            {
                Hide();
                return;
            }

            indexWg = 0;
            isDoing = true;
            QuestItem item = null;
            //先進正序結束過後進倒序
            if (queue.Count > 0)
            {
                item = queue.Dequeue();
                questParent = item;
                WgSidesUpdate(item);
            }
            else if (sidesQuest.Count > 0)
            {
                item = sidesQuest[0];
                indexWg++;
                questParent = item.Parent;
                WgSidesUpdate(item.Parent);
            }
            else
            {
                return;
            }

            canvasGroup.alpha = Empty;

            // The title key comes from the quest's CurrentType, so InProgress and Completed side
            // quests switch to "QuestState004" while other states keep their own key.
            var numStr = ((int)item.CurrentType).ToString("000");
            var state = Game.Data.Get<StringTableItem>("QuestState" + numStr);
            if (item.Type == QuestType.Main)
            {
                textName.text = item.Name;
            }
            else
            {
                if (item.CurrentType == QuestState.InProgress
                    || item.CurrentType == QuestState.Completed)
                {
                    state = Game.Data.Get<StringTableItem>("QuestState004");
                }
                textName.text = item.Parent?.Name;
            }
            textTitle.text = state?.StringValue;

            TweentStart();
        }

        private void TweentStart()
        {
            sequence = DOTween.Sequence();
            sequence.SetAutoKill(true);
            sequence.Append(canvasGroup.DOFade(Full, FadeInOutTime * 2));
            // The hold is a fixed 2 s here, so the sequence lasts 2 + 2 + 1 = 5 s.
            sequence.AppendInterval(2f);
            sequence.Append(canvasGroup.DOFade(Empty, FadeInOutTime));
            sequence.OnComplete(OnEnded);
        }

        private void WgSidesUpdate(QuestItem parent)
        {
            wgSides.ForEach(item =>
            {
                item.gameObject.SetActive(false);
            });
            var sideMsgEvent = sidesQuest.FindAll(item => item.Parent == parent);
            for (int i = 0; i < sideMsgEvent.Count; i++)
            {
                wgSides[i].UpdateTip(sideMsgEvent[i]);
            }
            indexWg = sideMsgEvent.Count;
            foreach (var item in sideMsgEvent)
            {
                sidesQuest.Remove(item);
            }
        }

        private void OnEnded()
        {
            // Reset to null here, so no incoming side quest can match the displayed parent until
            // DoNext sets it again.
            questParent = null;
            isDoing = false;
            indexWg = 0;
            DoNext();
        }
    }

    #endregion questMsg事件
}
