/*
 * Feeds a tracked-quest panel. Model holds the quest whose id is in
 * Game.PlayData.Quest.TrackedQuestID. Initialize redraws that quest's title plus one entry per
 * in-progress side quest, each with NeedCell rows of held versus required item counts.
 * RegisterEvents hooks quest and inventory events so the panel rebuilds when the tracked id
 * changes, adds or drops side-quest entries as quests enter or leave progress, and pushes new item
 * counts to the view. UnregisterEvents detaches the same handlers, and all view work goes through
 * the public Action fields.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using System.ComponentModel;

namespace Fenratro.UI
{
    /// <summary>
    /// One requirement row: the item, how many the player holds and how many the quest asks for.
    /// </summary>
    public class NeedCell
    {
        public InventoryItem Item { get; set; }
        public int HaveCount { get; set; }
        public int NeedCount { get; set; }
    }

    public class TrackedQuestController
    {
        public Action resetCells;
        public Action<bool> showPanel;
        public Action<string, int> setMainQuestName;
        public Action<QuestItem, List<NeedCell>> createSideQuest;
        public Action<string> deleteSideQuest;
        public Action<string, string, int> updateCount;

        // 要显示的任务（主线）
        QuestItem Model = new QuestItem();

        public TrackedQuestController()
        {
            // Model is null here when nothing is tracked; Initialize reloads it in any case.
            Model = GetQuest();
        }

        public void Initialize()
        {
            // Cells are cleared first, so calling Initialize again rebuilds the entries rather
            // than appending to them.
            resetCells?.Invoke();
            Model = GetQuest();
            if (Model == null)
            {
                // With nothing tracked, the title falls back to a string-table text with
                // importance -1.
                string name = Game.Data.Get<StringTableItem>("UITrackedQuestTitle").StringValue;
                setMainQuestName?.Invoke(name, -1);
            }
            else
            {
                string name = Model.Name;
                setMainQuestName?.Invoke(name, (int)Model.Importance);
                if (Model.SideQuests != null && Model.SideQuests.Count > 0)
                {
                    foreach (var item in Model.SideQuests)
                    {
                        // Side quests not in progress get no entry.
                        if (item.CurrentType == QuestState.InProgress)
                        {
                            List<NeedCell> needCells = new List<NeedCell>();
                            // A null result, meaning an unknown quest or no NeedInventory, still
                            // creates the side-quest entry, with an empty requirement list.
                            var needDict = GetQuestItemNeed(item.Id);
                            if (needDict != null)
                            {
                                foreach (var result in needDict)
                                {
                                    var data = GetItem(result.Key);
                                    int haveCount = GetItemCount(result.Key);
                                    int needCount = result.Value;
                                    needCells.Add(new NeedCell()
                                    {
                                        Item = data,
                                        HaveCount = haveCount,
                                        NeedCount = needCount
                                    });
                                }
                                createSideQuest?.Invoke(item, needCells);
                            }
                            else
                            {
                                List<NeedCell> noNeedCells = new List<NeedCell>();
                                createSideQuest?.Invoke(item, noNeedCells);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every handler added here is removed by UnregisterEvents, so the two must be called in
        /// pairs; otherwise handlers stay attached to the shared game data.
        /// </summary>
        public void RegisterEvents()
        {
            Game.PlayData.Quest.PropertyChanged += Quest_PropertyChanged;
            Game.PlayData.Quest.InProgressQuest.ItemRemoved += InProgressQuest_ItemRemoved;
            Game.PlayData.Quest.InProgressQuest.ItemAdded += InProgressQuest_ItemAdded;
            Game.PlayData.PlayerInventory.ItemAdded += PlayerUnventory_ItemAddedOrRemoved;
            Game.PlayData.PlayerInventory.ItemRemoved += PlayerUnventory_ItemAddedOrRemoved;
            Game.PlayData.PlayerInventory.ItemCountChanged += PlayerInventory_ItemCountChanged;
        }

        public void UnregisterEvents()
        {
            Game.PlayData.Quest.PropertyChanged -= Quest_PropertyChanged;
            Game.PlayData.Quest.InProgressQuest.ItemRemoved -= InProgressQuest_ItemRemoved;
            Game.PlayData.Quest.InProgressQuest.ItemAdded -= InProgressQuest_ItemAdded;
            Game.PlayData.PlayerInventory.ItemAdded -= PlayerUnventory_ItemAddedOrRemoved;
            Game.PlayData.PlayerInventory.ItemRemoved -= PlayerUnventory_ItemAddedOrRemoved;
            Game.PlayData.PlayerInventory.ItemCountChanged -= PlayerInventory_ItemCountChanged;
        }

        /// <summary>
        /// Only side quests whose parent is the tracked quest get a new entry. A main quest
        /// arriving while nothing is tracked becomes Model without any view callback. An id with no
        /// quest data ends the handler, so later ids in the same batch are skipped.
        /// </summary>
        private void InProgressQuest_ItemAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
        {
            foreach (var id in e.Items)
            {
                var quest = Game.Data.Get<QuestItem>(id);
                if (quest == null)
                {
                    return;
                }
                if (quest.Type == QuestType.Side && quest.Parent != null)
                {
                    if (quest.Parent.Id == Model?.Id)
                    {
                        var needList = GetQuestItemNeed(quest.Id);
                        if (needList != null)
                        {
                            List<NeedCell> needCells = new List<NeedCell>();
                            foreach (var need in needList)
                            {
                                var data = GetItem(need.Key);
                                int haveCount = GetItemCount(need.Key);
                                int needCount = need.Value;
                                needCells.Add(new NeedCell()
                                {
                                    Item = data,
                                    HaveCount = haveCount,
                                    NeedCount = needCount
                                });
                            }
                            createSideQuest?.Invoke(quest, needCells);
                        }
                        else
                        {
                            List<NeedCell> noNeedCells = new List<NeedCell>();
                            createSideQuest?.Invoke(quest, noNeedCells);
                        }
                    }
                }
                else if (quest.Type == QuestType.Main && Model == null)
                {
                    Model = quest;
                }
            }
        }

        /// <summary>
        /// Only side quests under the tracked main quest are dropped from the view, by quest id; an
        /// id with no quest data ends the handler early.
        /// </summary>
        private void InProgressQuest_ItemRemoved(object sender, EventBasedList<string>.ItemChangeEventArgs e)
        {
            foreach (var id in e.Items)
            {
                var quest = Game.Data.Get<QuestItem>(id);
                if (quest == null)
                {
                    return;
                }
                if (quest.Type == QuestType.Side && quest.Parent != null)
                {
                    if (quest.Parent.Id == Model?.Id)
                    {
                        deleteSideQuest?.Invoke(quest.Id);
                    }
                }
            }
        }

        private void Quest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other quest property changes are ignored. A new tracked id rebuilds everything and
            // shows the panel only when a quest is now tracked.
            if (e.PropertyName == nameof(Game.PlayData.Quest.TrackedQuestID))
            {
                Initialize();
                showPanel?.Invoke(Model != null);
            }
        }

        /// <summary>
        /// Added or removed stacks carry no total, so each item's count is re-read from the
        /// inventory before the view is updated.
        /// </summary>
        private void PlayerUnventory_ItemAddedOrRemoved(object sender, EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            if (Model == null)
            {
                return;
            }
            foreach (var item in e.Items)
            {
                int count = GetItemCount(item.ItemId);
                UpdateQuestItemCount(item.ItemId, count);
            }
        }

        /// <summary>
        /// Here the final count arrives with the event and is used as is.
        /// </summary>
        private void PlayerInventory_ItemCountChanged(string itemId, int formerCount, int finalCount)
        {
            if (Model == null)
            {
                return;
            }
            UpdateQuestItemCount(itemId, finalCount);
        }

        /// <summary>
        /// If the tracked quest itself needs items, only its requirements are matched and side
        /// quests are not checked. Side-quest needs are matched only when the main quest has none.
        /// The view receives the owning quest's id, the item id and the count, e.g. a side quest's
        /// id, the item id and 3.
        /// </summary>
        private void UpdateQuestItemCount(string itemId, int newCount)
        {
            // 主任务需要物品：直接刷新
            if (Model.NeedInventory.HasData())
            {
                foreach (var result in Model.NeedInventory)
                {
                    if (result.Key.Equals(itemId))
                    {
                        updateCount?.Invoke(Model.Id, itemId, newCount);
                    }
                }
            }
            else
            {
                if (Model.SideQuests != null && Model.SideQuests.Count > 0)
                {
                    foreach (var item in Model.SideQuests)
                    {
                        if (item.CurrentType == QuestState.InProgress)
                        {
                            if (item.NeedInventory.HasData())
                            {
                                foreach (var result in item.NeedInventory)
                                {
                                    if (result.Key.Equals(itemId))
                                    {
                                        updateCount?.Invoke(item.Id, itemId, newCount);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private QuestItem GetQuest()
        {
            // An empty or missing tracked id gives null without a data lookup.
            var id = Game.PlayData.Quest.TrackedQuestID;
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            return Game.Data.Get<QuestItem>(id);
        }

        private InventoryItem GetItem(string id)
        {
            var item = Game.Data.Get<InventoryItem>(id);
            if (item == null)
            {
                return null;
            }
            return item;
        }

        private int GetItemCount(string itemId)
        {
            // Matches item ids ignoring case and returns the Count of the first matching stack
            // only, or 0 when no stack matches.
            var inventoryEx = Game.PlayData.PlayerInventory.Find(x => x.Item.Id.Equals(itemId, StringComparison.OrdinalIgnoreCase));
            if (inventoryEx == null)
            {
                return 0;
            }
            return inventoryEx.Count;
        }

        /// <summary>
        /// Returns a new dictionary copied from the quest's NeedInventory, or null when the quest
        /// or its needs are missing. Callers treat null as having no requirements.
        /// </summary>
        private Dictionary<string, int> GetQuestItemNeed(string id)
        {
            Dictionary<string, int> needs = new Dictionary<string, int>();
            var quest = Game.Data.Get<QuestItem>(id);
            if (quest == null)
            {
                return null;
            }
            var need = quest.NeedInventory;
            if (need == null)
            {
                return null;
            }
            foreach (var i in need)
            {
                needs.Add(i.Key, i.Value);
            }
            return needs;
        }
    }
}
