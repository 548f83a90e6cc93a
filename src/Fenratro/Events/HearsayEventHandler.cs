/*
 * Picks and starts rumour events when a `HearsayEventArgs` arrives. The constructor copies the
 * event, NPC, location and item tables from the data provider once. `OnEvent` filters events by
 * trigger type, then by condition, repeat rules, a random roll and exclusivity, in that order.
 * `OnFire` draws random NPCs, locations and items for each chosen event and hands them to its
 * `HearsayAction` nodes. It then records an in-progress entry in `HearsayData`. Locations recorded
 * as occupied there are excluded from later draws.
 */
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Events
{
    public partial class HearsayEventHandler : IEventListener<HearsayEventArgs>
    {
        private readonly IDataProvider dataManager;
        private readonly ITimeSystem timeManager;
        private readonly GameData playData;
        private readonly HearsayData hearsayData;
        private readonly EventRouter router;
        private readonly List<HearsayEventItem> eventList;
        private readonly List<HearsayNpcItem> npcList;
        private readonly List<HearsayLocationItem> locationList;
        private readonly List<HearsayInventoryItem> inventoryList;

        public HearsayEventHandler(EventRouter router, IDataProvider dataProvider, ITimeSystem timeSystem, GameData playData, HearsayData hearsayData)
        {
            this.dataManager = dataProvider;
            this.timeManager = timeSystem;
            this.playData = playData;
            this.hearsayData = hearsayData;
            this.router = router;
            eventList = new List<HearsayEventItem>();
            // Each table is snapshotted here, so entries added to the provider afterwards are not
            // seen by this handler.
            foreach (var item in dataProvider.Get<HearsayEventItem>())
            {
                eventList.Add(item.Value);
            }
            npcList = new List<HearsayNpcItem>();
            foreach (var item in dataProvider.Get<HearsayNpcItem>())
            {
                npcList.Add(item.Value);
            }
            locationList = new List<HearsayLocationItem>();
            foreach (var item in dataProvider.Get<HearsayLocationItem>())
            {
                locationList.Add(item.Value);
            }
            inventoryList = new List<HearsayInventoryItem>();
            foreach (var item in dataProvider.Get<HearsayInventoryItem>())
            {
                inventoryList.Add(item.Value);
            }
        }

        /// <summary>
        /// Pass true to subscribe to the hourly tick and false to remove it. Paired calls keep the
        /// handler from being attached twice.
        /// </summary>
        public void RegisterTimeEvent(bool register)
        {
            if (register) {
                timeManager.OnHour += Time_OnHour;
            } else {
                timeManager.OnHour -= Time_OnHour;
            }
        }

        /// <summary>
        /// Non-generic entry point. It forwards through an `as` cast to the typed overload.
        /// </summary>
        public void OnEvent(EventArgs e)
        {
            OnEvent(e as HearsayEventArgs);
        }

        public void OnEvent(HearsayEventArgs e)
        {
            var type = e.Type;
            if (eventList == null)
            {
                Logger.Log("傳言系統沒有任何「事件」可發生", Logger.LogLevel.MESSAGE, "white");
                return;
            }
            var list = eventList.FindAll(eve => eve.TriggerType == e.Type);
            if (!list.HasData())
            {
                return;
            }
            var waiting = new List<HearsayEventItem>();
            foreach (var item in list)
            {
                if (item == null)
                    continue;
                // The `&&` chain short-circuits, so the random roll is made only for events whose
                // condition and repeat checks pass. `CheckWithOther` sees the events accepted so
                // far in list order.
                if (CheckCondition(item) && CheckRepeat(item) && CheckRandom(item.TriggerRate) && CheckWithOther(item, waiting))
                {
                    waiting.Add(item);
                }
            }
            OnFire(waiting);
        }

        /// <summary>
        /// Events are processed in list order, and each one skips itself (`continue`) when any draw
        /// falls short. Because `OccupiedLocation` grows after each fired event, later events in
        /// the same batch cannot take those locations.
        /// </summary>
        void OnFire(List<HearsayEventItem> list)
        {
            if (!list.HasData())
            {
                return;
            }
            foreach (var item in list)
            {
                var npcIdList = new List<string>();
                var npcList = new List<NpcItem>();
                // A count of zero or less needs no draw, and the event gets empty NPC lists.
                var npcCountNeeded = item.NpcCountNeeded;
                if (npcCountNeeded > 0)
                {
                    var list2 = GetRandomNpcs(item.NpcGroup, npcCountNeeded, item.NpcBlockList);
                    if (!list2.HasData() || list2.Count < npcCountNeeded)
                    {
                        continue;
                    }
                    foreach (var npc in list2)
                    {
                        npcIdList.Add(npc.Id);
                        npcList.Add(npc.NpcItem);
                    }
                }
                var locationIdList = new List<string>();
                var locationList = new List<Vector3>();
                var locationCountNeeded = item.LocationCountNeeded;
                if (locationCountNeeded > 0)
                {
                    var list2 = GetRandomLocations(item.LocationGroup, locationCountNeeded);
                    if (!list2.HasData() || list2.Count < locationCountNeeded)
                    {
                        continue;
                    }
                    foreach (var location in list2)
                    {
                        locationIdList.Add(location.Id);
                        locationList.Add(location.Location);
                    }
                }
                var inventoryIdList = new List<string>();
                var inventoryItemList = new List<InventoryItem>();
                var inventoryCountNeeded = item.InventoryCountNeeded;
                if (inventoryCountNeeded > 0)
                {
                    var list2 = GetRandomInventories(item.InventoryGroup, inventoryCountNeeded);
                    if (!list2.HasData() || list2.Count < inventoryCountNeeded)
                    {
                        continue;
                    }
                    foreach (var inventory in list2)
                    {
                        // Entries without a resolved item are logged and skipped, so the stored id
                        // list can be shorter than `InventoryCountNeeded` without cancelling the
                        // event.
                        if (inventory.InventoryItem == null)
                        {
                            Logger.LogError("找不到HearsayInventoryItem 中 inventoryId = " + inventory.InventoryItemId + "的物品");
                            continue;
                        }
                        inventoryIdList.Add(inventory.Id);
                        inventoryItemList.Add(inventory.InventoryItem);
                    }
                }
                if (item.EventActions != null)
                {
                    foreach (var node in item.EventActions)
                    {
                        if (node is HearsayAction action)
                        {
                            // Every `HearsayAction` in the flow receives the same drawn lists
                            // before the flow runs.
                            action.npcs = npcList;
                            action.locations = locationList;
                            action.inventories = inventoryItemList;
                        }
                    }
                    item.EventActions.GetValue<bool>();
                }
                var detail = new HearsayEventDetail
                {
                    EventId = item.Id,
                    NpcId = npcIdList,
                    LocationId = locationIdList,
                    inventoryId = inventoryIdList,
                    HappendDay = playData.DaysFromBeginning,
                    HappendTime = GetHappenedTime(item.TriggerType),
                    FinishedDay = playData.DaysFromBeginning + Mathf.FloorToInt(item.EventDuring),
                    FinishedTime = GetFinishedTime(item.TriggerType, item.EventDuring)
                };
                hearsayData.InprogressHearsay.Add(detail);
                hearsayData.InquiryHearsay.Add(detail);
                hearsayData.OccupiedLocation.AddRange(locationIdList);
            }
        }

        /// <summary>
        /// A missing condition flow counts as met.
        /// </summary>
        bool CheckCondition(HearsayEventItem eventItem)
        {
            var flow = eventItem.EventCondition;
            if (flow == null) {
                return true;
            }
            return flow.GetValue<bool>();
        }

        /// <summary>
        /// Non-repeating events pass only if no in-progress or completed entry has the same id.
        /// </summary>
        bool CheckRepeat(HearsayEventItem eventItem)
        {
            return eventItem.Repeat || (!hearsayData.InprogressHearsay.Exists(item => item.EventId == eventItem.Id) && !hearsayData.CompletedHearsay.Exists(item => item.EventId == eventItem.Id));
        }

        /// <summary>
        /// `Range(1, 100)` returns an integer from 1 to 99. A rate of 30 passes on 30 of the 99
        /// values; a rate of 99 or more always passes, and 0 or less never passes.
        /// </summary>
        bool CheckRandom(int rate)
        {
            return UnityEngine.Random.Range(1, 100) <= rate;
        }

        /// <summary>
        /// An event without `WithOther` is accepted only as the first one. Once any event without
        /// `WithOther` is accepted, nothing else is. For example, if A (`WithOther`) and then B
        /// (without) qualify, only A fires.
        /// </summary>
        bool CheckWithOther(HearsayEventItem eventItem, List<HearsayEventItem> list)
        {
            if (!eventItem.WithOther && list.HasData())
            {
                return false;
            }
            if (list.HasData())
            {
                if (list.CountIf(e => !e.WithOther) > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Draws without replacement from a copy of the group. Blocked ids are discarded as they
        /// are drawn, and the loop stops when the group runs out. In that case it returns fewer
        /// than `needCount`, and the caller skips the event. It returns null when there are no NPCs
        /// or none in the group.
        /// </summary>
        List<HearsayNpcItem> GetRandomNpcs(int groupNo, int needCount, List<string> blockList)
        {
            if (!npcList.HasData())
            {
                Logger.LogError("傳言系統沒有任何「人」可發生事件");
                return null;
            }
            var list = npcList.FindAll(n => n.GroupNumber == groupNo);
            if (!list.HasData())
            {
                Logger.LogError("傳言系統沒有任何屬於分組" + groupNo + "的「人」可發生事件");
                return null;
            }
            var result = new List<HearsayNpcItem>();
            while (needCount > 0)
            {
                var npc = list.Random();
                if (!blockList.HasData() || !blockList.Exists(n => n == npc.Id))
                {
                    // Since drawn entries are removed, the `Repeat` flag matters only when the
                    // group holds several entries with the same id.
                    if (npc.Repeat || !result.Exists(n => n.Id == npc.Id))
                    {
                        result.Add(npc);
                        needCount--;
                    }
                }
                list.Remove(npc);
                if (list.Count == 0)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same draw-without-replacement scheme as `GetRandomNpcs`. Locations already in
        /// `OccupiedLocation` are discarded instead of a block list.
        /// </summary>
        List<HearsayLocationItem> GetRandomLocations(int groupNo, int needCount)
        {
            if (!locationList.HasData())
            {
                Logger.LogError("傳言系統沒有任何「地點」可發生事件");
                return null;
            }
            var list = locationList.FindAll(l => l.GroupNumber == groupNo);
            if (!list.HasData())
            {
                Logger.LogError("傳言系統沒有任何屬於分組" + groupNo + "的「地點」可發生事件");
                return null;
            }
            var result = new List<HearsayLocationItem>();
            while (needCount > 0)
            {
                var location = list.Random();
                if (!hearsayData.OccupiedLocation.Exists(id => id == location.Id))
                {
                    result.Add(location);
                    needCount--;
                }
                list.Remove(location);
                if (list.Count == 0)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same draw scheme as `GetRandomNpcs`, with no block list.
        /// </summary>
        List<HearsayInventoryItem> GetRandomInventories(int groupNo, int needCount)
        {
            if (!inventoryList.HasData())
            {
                Logger.LogError("傳言系統沒有任何「道具」可發生事件");
                return null;
            }
            var list = inventoryList.FindAll(i => i.GroupNumber == groupNo);
            if (!list.HasData())
            {
                Logger.LogError("傳言系統沒有任何屬於分組" + groupNo + "的「道具」可發生事件");
                return null;
            }
            var result = new List<HearsayInventoryItem>();
            while (needCount > 0)
            {
                var item = list.Random();
                if (item.Repeat || !result.Exists(n => n.Id == item.Id))
                {
                    result.Add(item);
                    needCount--;
                }
                list.Remove(item);
                if (list.Count == 0)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Morning events start at 0.5 and night events at 1.0. Any other trigger also reports 0.5.
        /// </summary>
        float GetHappenedTime(HearsayTriggerType type)
        {
            switch (type)
            {
                case HearsayTriggerType.OnMorning:
                    return 0.5f;
                case HearsayTriggerType.OnNight:
                    return 1.0f;
                default:
                    return 0.5f;
            }
        }

        /// <summary>
        /// The result depends on whether start plus duration is a whole number: whole gives 1 and
        /// fractional gives 0.5. For example, morning (0.5) plus 1.5 is 2.0, giving 1; morning plus
        /// 1.0 is 1.5, giving 0.5. Other triggers start at 0.
        /// </summary>
        float GetFinishedTime(HearsayTriggerType type, float during)
        {
            float startTime = 0f;
            switch (type)
            {
                case HearsayTriggerType.OnMorning:
                    startTime = 0.5f;
                    break;
                case HearsayTriggerType.OnNight:
                    startTime = 1f;
                    break;
            }
            if (((startTime + during) * 10 % 10) <= 0) //to let it become like x.0 or x.5
            {
                return 1;
            }
            return 0.5f;
        }
    }
}
