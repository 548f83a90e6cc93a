/*
 * Keeps quest progress in QuestData in step with a blackboard holding inventory counts and
 * side-quest completion flags. The constructor hooks inventory changes and rebuilds runtime state
 * from the saved completed, in-progress and failed lists, installing triggers and timers for
 * running quests. OnEvent dispatches accept, give-up, finish and fail requests; each handler
 * checks the state lists, moves the quest id between them and sets eventSuccess, which decides
 * whether the event is passed on to the message handler. A trigger whose blackboard condition
 * holds sends Finish for its quest, and Accept for any follow-up quests, back through the router.
 */
using System;
using Fenratro.Data;
using Fenratro.Utility;
using Artemis.Blackboard;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Battle;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;

namespace Fenratro.Events
{
    /// <summary>
    /// 任務相關事件處理
    /// </summary>
    public class QuestEventHandler : IEventListener<QuestEventArgs>
    {
        /// <summary>
        /// Receives a quest event only after one of the state handlers has set eventSuccess for it.
        /// </summary>
        private QuestMessageEventHandler msgEventHandler;
        /// <summary>
        /// 任務條件黑板
        /// </summary>
        private BlackBoard blackboard;

        /// <summary>
        /// 任務資料
        /// </summary>
        private QuestData data;

        /// <summary>
        /// 資料提供者
        /// </summary>
        private IDataProvider dataManager;

        /// <summary>
        /// 事件路徑
        /// </summary>
        private EventRouter router;

        /// <summary>
        /// 時間系統
        /// </summary>
        private ITimeSystem time;

        /// <summary>
        /// 玩家資訊
        /// </summary>
        private Inventory inventory;

        /// <summary>
        /// 事件是否成功
        /// </summary>
        private bool eventSuccess = false;
        /// <summary>
        /// Convenience overload that takes the inventory, data provider and time system from the
        /// Game globals.
        /// </summary>
        public QuestEventHandler(EventRouter router, QuestData data) : this(Game.PlayData.PlayerInventory, router, data, Game.Data, Game.Time)
        {
        }
        public QuestEventHandler(Inventory inventory, EventRouter router, QuestData data, IDataProvider dataManager, ITimeSystem time)
        {
            blackboard = new BlackBoard();
            this.data = data;
            this.dataManager = dataManager;
            this.router = router;
            this.time = time;
            this.inventory = inventory;
            // These handlers keep the blackboard item counts current, but only for item ids a side
            // quest has already seeded.
            this.inventory.ItemAdded += Inventory_ItemAdded;
            this.inventory.ItemRemoved += Inventory_ItemRemoved;

            DataIni();
            msgEventHandler = new QuestMessageEventHandler(dataManager, Game.UI);
        }

        /// <summary>
        /// Detaches the inventory handlers attached in the constructor.
        /// </summary>
        ~QuestEventHandler()
        {
            inventory.ItemAdded -= Inventory_ItemAdded;
            inventory.ItemRemoved -= Inventory_ItemRemoved;
        }

        /// <summary>
        /// Each removed stack lowers the tracked count by its Count.
        /// </summary>
        private void Inventory_ItemRemoved(object sender, EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            foreach (InventoryEx item in e.Items)
            {
                SetInvEntry(item.ItemId, item.Count, false);
            }
        }

        /// <summary>
        /// Each added stack raises the tracked count by its Count.
        /// </summary>
        private void Inventory_ItemAdded(object sender, EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            foreach (InventoryEx item in e.Items)
            {
                SetInvEntry(item.ItemId, item.Count, true);
            }
        }

        /// <summary>
        /// Adjusts the count only for item ids that already have a blackboard entry and returns -1
        /// for any other id; with an entry of 3, adding 2 stores and returns 5, and removing 2
        /// would store 1.
        /// </summary>
        private int SetInvEntry(string invId, int value, bool isAdd)
        {
            if(blackboard.EntryList().ContainsKey(invId) == false)
            {
                return -1;
            }
            int origin = blackboard.GetEntry<int>(invId);
            origin += isAdd ? value : -value;
            blackboard.SetEntry(invId, origin);

            return origin;
        }

        /// <summary>
        /// Restores runtime quest state from the saved lists in the order completed, in progress,
        /// failed. Completed main quests run first so they can set Parent on their side quests
        /// before in-progress and failed side quests are passed to mainProcess, which reads Parent.
        /// </summary>
        private void DataIni()
        {
            QuestItem questQ60009 = null;
            List<string> rmList = new List<string>();

            // Records the parent of a side quest when that parent is Q60009 and data.CheckAllList
            // reports false for it; the parent's state is worked out after all three lists are
            // processed.
            Action<QuestItem> mainProcess = (quest) =>
            {
                if(quest.Type == QuestType.Side)
                {
                    if(quest.Parent != null)
                    {
                        if(!data.CheckAllList(quest.Parent.Id) && quest.Parent.Id == "Q60009")
                        {
                            questQ60009 = quest.Parent;
                        }
                    }
                }
            };

            foreach (string item in data.CompletedQuest)
            {
                QuestItem quest = dataManager.Get<QuestItem>(item);
                if (quest == null)
                {
                    Logger.Log("進行中遺失 " + item);
                    rmList.Add(item);
                    continue;
                }

                // Completed quests get no trigger; OnQuestEnded still runs so tracking and
                // leftover blackboard entries are cleaned up as after a live finish.
                quest.CurrentType = QuestState.Completed;
                
                // Only an existing flag is set; InitTrigger is what creates a side quest's flag,
                // starting at false.
                if (blackboard.GetEntry(quest.Id) != null)
                {
                    blackboard.SetEntry(quest.Id, true);
                }
                OnQuestEnded(quest);
                if (quest.Type == QuestType.Main)
                {
                    // Links each side quest back to this main quest, which side-quest acceptance
                    // and tracking depend on.
                    quest.SideQuests?.ForEach(side => side.Parent = quest);
                }
                else
                {
                    mainProcess(quest);
                }
            }

            // Unknown ids are removed after the loop, because changing a list while a foreach
            // walks it throws.
            rmList.ForEach((id) => data.CompletedQuest.Remove(id));
            rmList.Clear();

            foreach (string item in data.InProgressQuest)
            {
                QuestItem quest = dataManager.Get<QuestItem>(item);
                if (quest == null)
                {
                    Logger.Log("已完成遺失 " + item);
                    rmList.Add(item);
                    continue;
                }
                mainProcess(quest);

                quest.CurrentType = QuestState.InProgress;
                // For a side quest whose items are already held, InitTrigger sends Finish at once,
                // through SideQuestIni.
                Trigger trigger = InitTrigger(quest);
                if (trigger != null)
                {
                    blackboard.AddTrigger(trigger);
                }
                if(quest.TimeLimit > 0)
                {
                    // A timed quest fetches an existing token from the time system by quest id
                    // rather than registering a new timer.
                    quest.Timer = time.GetTimeToken(quest.Id);
                }
            }
            rmList.ForEach((id) => data.InProgressQuest.Remove(id));
            rmList.Clear();

            foreach (string item in data.FailQuest)
            {
                QuestItem quest = dataManager.Get<QuestItem>(item);
                if (quest == null)
                {
                    Logger.Log("失敗遺失 " + item);
                    rmList.Add(item);
                    continue;
                }
                mainProcess(quest);

                quest.CurrentType = QuestState.Failed;
            }
            rmList.ForEach((id) => data.FailQuest.Remove(id));
            rmList.Clear();
                
            // Derives the recorded parent's state from its last side quest: completed makes the
            // parent completed, an unset state (0 or None) puts the parent in progress with its
            // trigger and timer, and failed makes it failed.
            if (questQ60009 != null)
            {
                if(questQ60009.SideQuests.HasData())
                {
                    QuestItem quest = questQ60009.SideQuests[questQ60009.SideQuests.Count - 1];
                    if (quest.CurrentType == QuestState.Completed)
                    {
                        questQ60009.CurrentType = QuestState.Completed;
                        // The indexer gives the id list for a state, so the parent id is added to
                        // the matching saved list.
                        data[QuestState.Completed].Add(questQ60009.Id);
                    }
                    else if (quest.CurrentType == 0 || quest.CurrentType == QuestState.None)
                    {
                        questQ60009.CurrentType = QuestState.InProgress;
                        data[QuestState.InProgress].Add(questQ60009.Id);
                        questQ60009.CurrentType = QuestState.InProgress;
                        Trigger trigger = InitTrigger(questQ60009);
                        if (trigger != null)
                        {
                            blackboard.AddTrigger(trigger);
                        }
                        if(questQ60009.TimeLimit > 0)
                        {
                            questQ60009.Timer = time.GetTimeToken(questQ60009.Id);
                        }
                    }
                    else if(quest.CurrentType == QuestState.Failed)
                    {
                        questQ60009.CurrentType = QuestState.Failed;
                        data[QuestState.Failed].Add(questQ60009.Id);
                    }
                }
            }

            // A tracked id found in none of the lists is cleared, so the UI never tracks a quest
            // that was dropped above.
            if (!data.CheckAllList(data.TrackedQuestID))
            {
                data.TrackedQuestID = string.Empty;
            }
        }


        public void OnEvent(EventArgs e)
        {
            // The 'as' cast passes the argument on only when it is a QuestEventArgs.
            OnEvent(e as QuestEventArgs);
        }

        /// <summary>
        /// 任務事件
        /// </summary>
        /// <param name="e"></param>
        public void OnEvent(QuestEventArgs e)
        {
            // Reset for each event so only a handler that really changed quest state marks it for
            // forwarding.
            eventSuccess = false;
            QuestItem quest = dataManager.Get<QuestItem>(e.QuestId);
            if (quest == null)
            {
                // Ids the data provider does not know are ignored.
                return;
            }
            switch (e.Type)
            {
                case QuestEventType.Accept:
                    OnAccepted(quest);
                    break;
                case QuestEventType.GiveUp:
                    OnGiveUp(quest);
                    break;
                case QuestEventType.Finish:
                    OnFinished(quest);
                    break;
                case QuestEventType.Failed:
                    OnFailed(quest);
                    break;
            }
            if(eventSuccess)
            {
                // Rejected requests, such as accepting a quest already in a list, never reach the
                // message handler.
                msgEventHandler.OnEvent(e);
            }
        }

        /// <summary>
        /// Watches the main quest id and the comma-separated SideQuestId values; for main quest M
        /// with SideQuestId "S1,S2" the names are M, S1, S2. The condition is met when there are no
        /// side quests or the blackboard flag of the last side quest is true.
        /// </summary>
        private Func<bool> MainQuestIni(QuestItem item, ref string[] triggerNames)
        {
            Func<bool> condition;
            List<string> sideQuest = item.SideQuestId.Split(',').ToList();
            sideQuest.Insert(0, item.Id);

            condition = () =>
            {
                // 沒有支線任務
                if(item.SideQuests == null)
                {
                    return true;
                }
                string last = item.SideQuests[item.SideQuests.Count - 1].Id;
                return blackboard.GetEntry<bool>(last);
            };
            
            triggerNames = sideQuest.ToArray();
            return condition;
        }

        /// <summary>
        /// Watches the needed item ids, hands the quest's side quests back as follow-ups, and
        /// builds a condition that holds only when every needed item count is at least its required
        /// amount.
        /// </summary>
        private Func<bool> SideQuestIni(QuestItem item, ref string[] triggerNames, ref List<QuestItem> next)
        {
            triggerNames = item.NeedInventory.Keys.ToArray();
            next = item.SideQuests;
            Func<bool> condition = () =>
            {
                // 沒有查詢項目
                if(item.NeedInventory == null)
                {
                    return true;
                }
                // Stops at the first shortfall; for needs {A:3, B:1} with counts A=3, B=0 the
                // check on B returns false.
                bool reValue = false;
                foreach (var kvp in item.NeedInventory)
                {
                    reValue = blackboard.GetEntry<int>(kvp.Key) >= kvp.Value;
                    if (reValue == false)
                    {
                        return false;
                    }
                }
                return reValue;
            };

            // Seeds the blackboard with current inventory counts, which also lets SetInvEntry
            // track these ids from now on.
            bool meetCondition = true;
            foreach (var invid in item.NeedInventory)
            {
                var query = inventory.FindAll((x) =>
                {
                    return x.ItemId == invid.Key;
                });
                // inventory.CheckCount gives the count for the entries whose ItemId matches this
                // needed id.
                int value = inventory.CheckCount(query);
                blackboard.SetEntry(invid.Key, value);
                if (value < invid.Value)
                {
                    meetCondition = false;
                }
            }
            if (meetCondition)
            {
                // Items already held finish the quest at once and accept its follow-ups, before
                // the trigger is returned and registered.
                OnFire(TriggerStateType.Fire, item.Id, next);
            }
            return condition;
        }

        /// <summary>
        /// Builds the trigger that finishes a running quest. Side quests with no needed items get a
        /// false flag but no trigger, so they end only through an explicit Finish event.
        /// </summary>
        private Trigger InitTrigger(QuestItem item)
        {
            Func<bool> condition = null;
            // Reads condition when the trigger checks it, not when the lambda is made, so it sees
            // the function assigned further down; with no condition it always reports true.
            Func<BlackBoard, TriggerStateType, bool> stopCondition = (board, state) =>
            {
                if (condition != null)
                {
                    return (state == TriggerStateType.Stopped || state == TriggerStateType.Fire) && condition();
                }
                return true;
            };
            string[] triggerNames = null;
            List<QuestItem> next = null;

            if (item.Type == QuestType.Main)
            {
                condition = MainQuestIni(item, ref triggerNames);
            }
            else
            {
                // Creates the completion flag as false; OnFinished sets it to true, and a main
                // quest's condition reads the flag of its last side quest.
                blackboard.SetEntry(item.Id, false);
                // 沒有搜尋項目
                if (item.NeedInventory == null || item.NeedInventory.Count == 0)
                {
                    return null;
                }

                condition = SideQuestIni(item, ref triggerNames, ref next);
            }

            // next stays null for main quests, so a main trigger only sends Finish, while a side
            // trigger also accepts its follow-up quests.
            return new TriggerMultiCondition(stopCondition, 
                state => {
                    OnFire(state, item.Id, next);
                }, triggerNames);
        }

        void OnFire(TriggerStateType state, string questId, List<QuestItem> nextQuest = null)
        {
            // Only the Stopped and Fire states act. Finish for this quest is sent before Accept
            // for each follow-up, in list order.
            if (state == TriggerStateType.Stopped || state == TriggerStateType.Fire)
            {
                router.Send(new QuestEventArgs
                {
                    QuestId = questId,
                    Type = QuestEventType.Finish
                }, true);
                if(nextQuest != null)
                {
                    foreach(QuestItem item in nextQuest)
                    {
                        router.Send(new QuestEventArgs
                        {
                            QuestId = item.Id,
                            Type = QuestEventType.Accept
                        }, true);
                    }
                }
            }
        }

        #region 事件處理區

        /// <summary>
        /// 接受任務
        /// </summary>
        /// <param name="quest"></param>
        /// <returns></returns>
        private void OnAccepted(QuestItem quest)
        {
            //任務已接取
            if (data[QuestState.InProgress].Contains(quest.Id))
            {
                return;
            }
            //任務已完成
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                return;
            }
            //任務已失敗
            if (data[QuestState.Failed].Contains(quest.Id))
            {
                return;
            }

            // A side quest needs its Parent, which tracking and the parent's message index both
            // use.
            if (quest.Type == QuestType.Side && quest.Parent == null)
            {
                Logger.LogError(quest.Id + " 接子任務 掛了沒給大任務 ");
                return;
            }
            quest.CurrentType = QuestState.InProgress;
            data.InProgressQuest.Add(quest.Id);

            Trigger trigger = InitTrigger(quest);
            if (trigger != null)
            {
                blackboard.AddTrigger(trigger);
            }
            // Set before the optional steps below, so a side quest that returns early at the
            // description checks still counts as accepted.
            eventSuccess = true;
            SetTractedOnAccept(quest);

            if (quest.AcceptAction != null)
            {
                // GetValue runs the accept action; its return value is not used.
                quest.AcceptAction.GetValue();
            }

            if (quest.TimeLimit > 0)
            {
                GivenQuestAction action = new GivenQuestAction() { questId = quest.Id, type = QuestEventType.Failed };
                // Registers a GivenQuestAction carrying this quest id and the Failed type with the
                // game time system, using TimeLimit, and keeps the token so finish or give-up can
                // unregister it.
                quest.Timer = Game.Time.Register(quest.Id, action, 0, quest.TimeLimit);
            }

            if (quest.Type == QuestType.Side)
            {
                if (!quest.IsUpdateDesc)
                {
                    return;
                }
                // The side quest's position among its parent's side quests becomes the parent's
                // current message index; the third side quest stores 2.
                int index = quest.Parent.SideQuests.FindIndex(side => side.Id.Equals(quest.Id));
                if (index == -1)
                {
                    return;
                }
                if (data.QuestCurrentMessage.ContainsKey(quest.Parent.Id))
                {
                    data.QuestCurrentMessage[quest.Parent.Id] = index;
                }
                else
                {
                    data.QuestCurrentMessage.Add(quest.Parent.Id, index);
                }
            }
            else
            {
                // Main quests are listed as newly accepted until OnQuestEnded removes them.
                data.NewAcceptQuest.Add(quest.Id);
            }

            // 任務接取成功
            Game.PlayData.OnEvent(BattleEventType.QuestAccepted, quest.Id);
            Logger.Log($"接取任務 {quest.Id} : {quest.Name} !!");
        }

        private void TimerUnregister(QuestItem item)
        {
            // Uses the token stored on the quest when it was accepted or restored.
            Game.Time.Unregister(item.Timer);
        }

        /// <summary>
        /// Takes the first monitored property name as the quest id and sends Finish for it through
        /// the router.
        /// </summary>
        private void OnTrigged(Trigger trigger)
        {
            string questId = trigger.WorldPropertiesMonitored[0];
            dataManager.Get<QuestItem>(questId);

            router.Send(new QuestEventArgs
            {
                QuestId = questId,
                Type = QuestEventType.Finish
            }, true);
        }

        /// <summary>
        /// 放棄任務
        /// </summary>
        /// <param name="quest"></param>
        private void OnGiveUp(QuestItem quest)
        {
            //任務未接取
            if (data[QuestState.InProgress].Contains(quest.Id) == false)
            {
                return;
            }
            //任務已完成
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                return;
            }
            //任務已失敗
            if (data[QuestState.Failed].Contains(quest.Id))
            {
                return;
            }

            // Triggers are fetched before any state changes, so they can be removed below.
            List<Trigger> trigger = blackboard.TriggerList(quest.Id);

            data.InProgressQuest.Remove(quest.Id);
            // Giving up is stored the same way as failing: the quest moves to the failed list.
            quest.CurrentType = QuestState.Failed;
            data.FailQuest.Add(quest.Id);
            // Iterates a copy, so triggers taking themselves out of the original list do not
            // disturb the loop.
            trigger?.ToList().ForEach((t) => t.RemoveThisTrigger());

            TimerUnregister(quest);
            // The id is already out of the in-progress list, so tracking cannot move back to this
            // quest.
            OnQuestEnded(quest);
            eventSuccess = true;

            // 任務失敗了
            Game.PlayData.OnEvent(BattleEventType.QuestFailed, quest.Id);
            Logger.Log($"放棄任務 {quest.Id} : {quest.Name} !!");
        }

        /// <summary>
        /// 任務完成
        /// </summary>
        /// <param name="quest"></param>
        /// <returns></returns>
        private void OnFinished(QuestItem quest)
        {
            // Only a quest in progress can finish; anything else is logged as an error and
            // ignored.
            if (data[QuestState.InProgress].Contains(quest.Id) == false)
            {
                Logger.LogError(quest.Id + " 未接取此任務 !!");
                return;
            }
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                Logger.LogError(quest.Id + " 此任務已完成 !!");
                return;
            }
            quest.CurrentType = QuestState.Completed;
            // Leaving the in-progress list before OnQuestEnded keeps SetTractedOnEnd from picking
            // this quest as the new tracked quest.
            data.InProgressQuest.Remove(quest.Id);
            data.CompletedQuest.Add(quest.Id);
            
            if (blackboard.GetEntry(quest.Id) != null)
            {
                // This true flag is what a main quest's trigger condition waits for on its last
                // side quest.
                blackboard.SetEntry(quest.Id, true);
            }

            TimerUnregister(quest);
            OnQuestEnded(quest);
            // Runs the complete action, then the rewards, before the success is reported.
            quest.CompleteAction?.GetValue();

            QuestReward(quest);
            eventSuccess = true;

            // 任務完成了
            Game.PlayData.OnEvent(BattleEventType.QuestCompleted, quest.Id);
            Logger.Log($"任務完成 {quest.Id} : {quest.Name} !!");
        }

        /// <summary>
        /// Collects rewards into one MultiAction: experience if it is nonzero, and a player
        /// property change for each nonzero value, where the sign chooses Add or Sub and the value
        /// is passed as is. For {X:5, Y:-2, Z:0}, X gets Add with 5, Y gets Sub with -2, and Z is
        /// skipped.
        /// </summary>
        private void QuestReward(QuestItem quest)
        {
            MultiAction multiAction = new MultiAction();

            var exp = quest.Exp;
            var prop = quest.Property;
            if (exp != 0)
            {
                AddExpAction action = new AddExpAction
                {
                    exp = exp
                };
                multiAction.Add(action);
            }
            if (prop != null && prop.Count > 0)
            {
                foreach (var kvp in prop)
                {
                    if (!kvp.Value.Equals(0))
                    {
                        SetNpcPropertyAction action = new SetNpcPropertyAction
                        {
                            npcId = GameConfig.PlayerTag,
                            prop = kvp.Key,
                            value = kvp.Value,
                            method = kvp.Value > 0 ? SetFlagAction.Method.Add : SetFlagAction.Method.Sub
                        };
                        multiAction.Add(action);
                    }
                }
            }

            multiAction.GetValue();
        }


        /// <summary>
        /// 任務結束処理
        /// </summary>
        /// <param name="quest"></param>
        private void OnQuestEnded(QuestItem quest)
        {
            // Tracking is updated first, for main and side quests alike.
            SetTractedOnEnd(quest);
            if (quest.Type == QuestType.Main)
            {
                //支線處理----------------------
                if (blackboard.TriggerList().ContainsKey(quest.Id) == false)
                {
                    return;
                }
                List<Trigger> trigger = blackboard.TriggerList(quest.Id);
                quest.SideQuests?.ForEach(item =>
                {
                    // For each side quest, its flag is removed, it leaves the in-progress list,
                    // and its triggers are removed.
                    blackboard.RemoveEntry(item.Id);
                    if (data.InProgressQuest.Contains(item.Id))
                    {
                        data.InProgressQuest.Remove(item.Id);
                    }
                    var listener = blackboard.TriggerList(item.Id);
                    // Removes from the end until the list is empty; each RemoveThisTrigger call
                    // must take the trigger out of this list or the loop never ends.
                    while (listener.Count > 0)
                    {
                        listener[listener.Count - 1].RemoveThisTrigger();
                    }
                });
                blackboard.RemoveEntry(quest.Id);
                while (trigger.Count > 0)
                {
                    trigger[trigger.Count - 1].RemoveThisTrigger();
                }

                // Leaving the newly accepted list pairs with the add made on accept.
                if (data.NewAcceptQuest.Exists(q => q.Equals(quest.Id)))
                {
                    data.NewAcceptQuest.Remove(quest.Id);
                }
            }
            else
            {
                if (quest.NeedInventory == null)
                {
                    return;
                }
                if (blackboard.TriggerList().ContainsKey(quest.Id) == false)
                {
                    return;
                }
                foreach (var kvp in quest.NeedInventory)
                {
                    // Removing the item entries stops SetInvEntry from updating them, since it
                    // skips ids without an entry.
                    blackboard.RemoveEntry(kvp.Key);
                }
            }
        }

        /// <summary>
        /// 任務失敗
        /// </summary>
        /// <param name="quest"></param>
        /// <returns></returns>
        private void OnFailed(QuestItem quest)
        {
            //任務未接取
            if (data[QuestState.InProgress].Contains(quest.Id) == false)
            {
                return;
            }
            //任務已完成
            if (data[QuestState.Completed].Contains(quest.Id))
            {
                return;
            }
            //任務已失敗
            if (data[QuestState.Failed].Contains(quest.Id))
            {
                return;
            }

            // Leaves the in-progress list before OnQuestEnded so tracking moves to another quest,
            // not to this one.
            data.InProgressQuest.Remove(quest.Id);

            OnQuestEnded(quest);
            quest.CurrentType = QuestState.Failed;
            data.FailQuest.Add(quest.Id);
            eventSuccess = true;

            // 任務失敗了
            Game.PlayData.OnEvent(BattleEventType.QuestFailed, quest.Id);
            Logger.Log($"任務失敗 {quest.Id} : {quest.Name} !!");
        }

        #endregion

        #region QuestMessages

        /// <summary>
        /// Sets tracking only when nothing is tracked; a side quest makes its parent the tracked
        /// quest.
        /// </summary>
        private void SetTractedOnAccept(QuestItem questItem)
        {
            if (!string.IsNullOrEmpty(data.TrackedQuestID))
            {
                return;
            }
            if (questItem.Type == QuestType.Main)
            {
                data.TrackedQuestID = questItem.Id;
            }
            else
            {
                data.TrackedQuestID = questItem.Parent.Id;
            }
        }

        /// <summary>
        /// Acts only when the ended quest is the tracked one, so a side quest ending leaves its
        /// tracked parent alone. The first in-progress id without an underscore takes over; for
        /// ["M2_1", "M3"] that is "M3", and if no id qualifies tracking is cleared.
        /// </summary>
        private void SetTractedOnEnd(QuestItem questItem)
        {
            if (data.TrackedQuestID != questItem.Id)
            {
                return;
            }
            if (data[QuestState.InProgress].Count > 0)
            {
                var id = data[QuestState.InProgress].Find(q => !q.Contains("_"));
                if (string.IsNullOrEmpty(id))
                {
                    data.TrackedQuestID = string.Empty;
                    return;
                }
                data.TrackedQuestID = id;
            }
            else
            {
                data.TrackedQuestID = string.Empty;
            }
        }

        #endregion
    }
}
