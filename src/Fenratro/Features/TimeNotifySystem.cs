/*
 * Keeps game-world time by handing the clock to a pluggable ITimeProvider and turning its minute,
 * hour and day callbacks into scheduled work. One-shot TimeTokens sit in a list kept in due-time
 * order, and each minute tick runs and removes every token that has come due. Hourly NPC routines
 * are grouped by hour in batches of at most 100 and run on the hour tick unless StopNPCEvent is
 * set. Every tick also writes the current time into Game.PlayData. SetTimeProvider must be called
 * first; until then ticks never arrive, and Enabled, SetTime and AddHours only report or log the
 * missing provider.
 */
namespace Fenratro.Features {
    using System;
    using System.Collections.Generic;
    using Artemis.Attributes;
    using Fenratro.Data;
    using Fenratro.Data.Converter;
    using Fenratro.Flow;
    using Fenratro.Utility;
    using MessagePack;

    [ArtemisEntitySystem]
    public class TimeSystem : ITimeSystem {
        private bool stopNPCEvent;
        /// <summary>
        /// Register's binary-search insert keeps this in ascending Time order, and OnMinuteChanged
        /// depends on that because it only ever looks at index 0.
        /// </summary>
        private EventBasedList<TimeToken> table = new EventBasedList<TimeToken>();
        private TimeTokenComparer comparer = new TimeTokenComparer();
        private NpcTimeComparer npcTimeComparer = new NpcTimeComparer();
        /// <summary>
        /// Maps an hour of the day to batches of NPC tokens; NpcRegister fills each inner list up
        /// to 100 before starting another, and NpcTableEvent yields once before each batch.
        /// </summary>
        private Dictionary<int, List<List<NpcTimeToken>>> npcBehaviorTable = new Dictionary<int, List<List<NpcTimeToken>>>();
        private ITimeProvider timeProvider;
        private const string NEED_TIME_PROVIDER = "場景中必須要有 Sky Dome (TOD_Sky) 或 EnviroSky";

        #region Private Class

        private class TimeTokenComparer : Comparer<TimeToken>
        {
            public override int Compare(TimeToken x, TimeToken y)
            {
                // Orders by due time alone, so two tokens with the same Time compare equal and
                // BinarySearch may land on either one.
                return x.Time.CompareTo(y.Time);
            }
        }

        private class NpcTimeComparer : Comparer<NpcTimeToken>
        {
            public override int Compare(NpcTimeToken x, NpcTimeToken y)
            {
                if (x.Hour >= y.Hour)
                    return 1;
                else
                    return -1;
            }
        }

        #endregion

        /// <summary>
        /// 每分鐘會呼叫
        /// </summary>
        public event Action OnMinute;

        /// <summary>
        /// 每小時會呼叫
        /// </summary>
        public event Action OnHour;

        /// <summary>
        /// 每天會呼叫
        /// </summary>
        public event Action OnDay;

        /// <summary>
        /// 回傳現在時間
        /// </summary>
        public DateTime CurrentTime => timeProvider != null ? timeProvider.CurrentTime : DateTime.Now;

        public bool IsLock { get; set; }

        /// <summary>
        /// 開關(跟作弊開關時間不同，此是停止全部未計算的點擊button時間)
        /// </summary>
        public bool Enabled {
            // With no provider set, the clock reads as disabled.
            get {
                if(timeProvider == null)
                    return false;
                else
                    return timeProvider.Enabled;
            }
            set {
                // While IsLock is true, writes are dropped silently, so nothing can pause or
                // resume the clock until the lock is cleared.
                if(IsLock) return;
                if(timeProvider != null) {
                    timeProvider.Enabled = value;
                } else {
                    Logger.LogError(NEED_TIME_PROVIDER);
                }
            }
        }

        /// <summary>
        /// 用於通知npc進入行為極限，優先級較目前行為高即打斷進行通知。
        /// </summary>
        /// <value><c>true</c> if stop npc event; otherwise, <c>false</c>.</value>
        public bool StopNPCEvent {
            get { return stopNPCEvent; }
            set { stopNPCEvent = value; }
        }

        /// <summary>
        /// 設定計時器
        /// </summary>
        /// <param name="provider"></param>
        public void SetTimeProvider(ITimeProvider provider) {
            if(timeProvider != null) {
                timeProvider = null;
            }

            // The provider is seeded from the saved GameWorldTime and the configured day length,
            // then started, so time resumes where the save left off.
            timeProvider = provider;
            timeProvider.CurrentTime = Game.PlayData.GameWorldTime;
            timeProvider.DayLengthInMinutes = GameConfig.DayLengthInMinutes;
            timeProvider.Enabled = true;

            // These handlers are the only path by which tokens and NPC routines run; Update just
            // lets the provider advance and raise them.
            timeProvider.MinuteChange += OnMinuteChanged;
            timeProvider.HourChange += OnHourChanged;
            timeProvider.DayChange += OnDayChanged;

            // Every insert or removal on the table points Game.PlayData.TimeTokens back at it, so
            // the saved data follows the live schedule.
            table.ItemAdded += TimeTokenChange;
            table.ItemRemoved += TimeTokenChange;
        }

        private void TimeTokenChange(object sender, EventBasedList<TimeToken>.ItemChangeEventArgs e) {
            Game.PlayData.TimeTokens = table;
        }

        /// <summary>
        /// 更新時間資訊
        /// </summary>
        public void Update() {
            if(timeProvider != null) {
                timeProvider.Update();
            }
        }

        /// <summary>
        /// 每分鐘更新會執行到期的TimeToken, 設定GameWorldTime, 呼叫OnMinute
        /// </summary>
        /// <param name="minute">Minute.</param>
        private void OnMinuteChanged(int minute) {
            if (table.Count > 0)
            {
                var token = table[0];
                // Because the table is sorted, the loop stops at the first token not yet due: at
                // 10:00 with tokens due 09:30, 10:00 and 11:00, the first two run in that order
                // and the 11:00 one is left at index 0.
                while (token.Time <= CurrentTime)
                {
                    token.Invoke();
                    table.RemoveAt(0);
                    if (table.Count <= 0)
                        break;
                    token = table[0];
                }
            }

            // Tokens run first, then the saved time is updated, and only then are minute
            // subscribers notified.
            Game.PlayData.GameWorldTime = CurrentTime;
            OnMinute?.Invoke();
        }

        /// <summary>
        /// 每小時會呼叫OnHour, 設定GameWorldTime, 巡視NPC作息表
        /// </summary>
        /// <param name="hour">Hour.</param>
        private void OnHourChanged(int hour) {
            OnHour?.Invoke();
            Game.PlayData.GameWorldTime = CurrentTime;

            // With StopNPCEvent set, both the routine table and the hour-5 area music are skipped;
            // OnHour subscribers and the saved time still update.
            if (stopNPCEvent)
                return;
            // NpcTableEvent is async void and is not awaited, so whatever follows its first await
            // runs after this method has already returned.
            NpcTableEvent(hour);

            //日出日落
            if (hour == 5)
                Game.Audio.PlayAreaBGM();
        }

        /// <summary>
        /// 每天會呼叫OnDay, 設定GameWorldTime及DaysFromBeginning
        /// </summary>
        /// <param name="day">Day.</param>
        private void OnDayChanged(int day) {
            OnDay?.Invoke();
            Game.PlayData.GameWorldTime = CurrentTime;
            Game.PlayData.DaysFromBeginning = ComputeDay();
            Game.Achievement.CheckDayLimited(Game.PlayData.DaysFromBeginning);
        }

        /// <summary>
        /// 計算當前是第幾天
        /// </summary>
        /// <returns>The day.</returns>
        private int ComputeDay() {
            DateTime startTime = GameConfig.DefaultWorldTime.Date;
            // For example, with a start date of the 1st and a current time of the 3rd at 08:00,
            // the span is 2 days 8 hours, so .Days is 2 and the result is 3; the start day itself
            // counts as day 1.
            return (CurrentTime - startTime).Days + 1;
        }

        /// <summary>
        /// 巡視常駐NPC的作息表
        /// </summary>
        /// <param name="hour">Hour.</param>
        private async void NpcTableEvent(int hour) {
            if (npcBehaviorTable.ContainsKey(hour) && npcBehaviorTable[hour].Count > 0) {
                foreach (var list in npcBehaviorTable[hour]) {
                    // Yields once before each batch of up to 100 tokens, so a crowded hour is run
                    // in several steps instead of all at once.
                    await AsyncTools.Delay(0);
                    for (int i = 0; i < list.Count; i++) {
                        list[i].Invoke();
                    }
                }
            }
            #region Event放在這

            // WaitForBehaviorCheckList maps an entity id to an hour; the entries for the current
            // hour get their NPC's most recent behaviour replayed.
            if (Game.PlayData.WaitForBehaviorCheckList == null)
                return;
            if(Game.PlayData.WaitForBehaviorCheckList.Count > 0) {
                // Keys are collected and removed only after enumeration ends, since standard .NET
                // collections throw when they are changed while being enumerated.
                List<string> removeList = new List<string>();
                foreach (var item in Game.PlayData.WaitForBehaviorCheckList) {
                    if (item.Value == hour) {
                        var npc = Game.EntityManager.GetComponent<NpcObjectComponent>(item.Key);
                        if (npc != null)
                        {
                            var behaviour = npc.GetRecentBehaviour();
                            if (behaviour != null)
                            {
                                npc.TimeEvnet(behaviour);
                            }
                            // An entry is dropped once its NPC is found, even if that NPC has no
                            // recent behaviour; an entry whose NPC is not found stays and is tried
                            // again the next time this hour comes round.
                            removeList.Add(item.Key);
                        }
                    }
                }
                foreach (var key in removeList)
                    Game.PlayData.WaitForBehaviorCheckList.Remove(key);
                removeList = null;
            }
            #endregion

        }

        #region TimeToken

        /// <summary>
        /// 設定於特定時間執行的事件
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="func">委託</param>
        /// <param name="day">單位:天</param>
        /// <param name="hour">單位:小時</param>
        public TimeToken Register(string name, GameAction func, int day, int hour) {
            // Due time is now plus day days and hour hours; for example, at 06:00 with day 1 and
            // hour 2, the token is due at 08:00 the next day.
            TimeToken tt = TimeToken.Create(name, func, CurrentTime, day, hour);

            // On a miss, ~index is the insertion point: for times [08:00, 12:00], a new 10:00
            // token gets ~1, so it goes in at 1. On an equal time, it goes in front of whichever
            // match was found.
            int index = table.BinarySearch(tt, comparer);
            if (index < 0) {
                index = ~index;
            }

            table.Insert(index, tt);
            return tt;
        }

        /// <summary>
        /// 刪除特定時間
        /// </summary>
        /// <param name="token">Token.</param>
        public void Unregister(TimeToken token) {
            // TimeToken is a struct, so IndexOf compares field by field and removes the first
            // entry whose Span, Time, Func and Name all equal those of the token passed in.
            int index = table.IndexOf(token);
            if (index != -1) {
                table.RemoveAt(index);
            }
        }

        /// <summary>
        /// !!!!!!!!READ
        /// 目前遊戲測試階段，畫面非常卡時，但時間流動非常快
        /// 注意：必須在進入EventHandler內部後，再設定時間
        /// 否則時間到後會引發相當多期間的事件
        /// </summary>
        /// <param name="t">T.</param>
        public void SetTime(DateTime t) {
            if (timeProvider == null) {
                Logger.LogError(NEED_TIME_PROVIDER);
                return;
            }
            // Tokens are not run here; any that the jump made due all run together on the
            // provider's next MinuteChange.
            timeProvider.CurrentTime = t;
        }
        #endregion

        public void SetTimeTable(EventBasedList<TimeToken> table) {
            ClearTimeTable();
            // Clears the current table and all NPC routines before taking the new list.
            this.table = table;
        }

        public TimeToken GetTimeToken(string Name) {
            return table.Find(token => token.Name.Equals(Name));
        }

        public void ClearTimeTable() {
            table.Clear();
            npcBehaviorTable.Clear();
        }

        /// <summary>
        /// 增加幾個小時
        /// </summary>
        /// <param name="hour">Hour.</param>
        public bool AddHours(int hour) {
            if (timeProvider != null) {
                // Hour, day and token handling for the skipped time is left to whatever callbacks
                // the provider raises.
                timeProvider.AddHours(hour);
                return true;
            } else {
                Logger.LogError(NEED_TIME_PROVIDER);
                return false;
            }
        }

        #region NPC事件計時器註冊
        /// <summary>
        /// 註冊NPC的TimeEvent計時器，紀錄用來後續撤銷。
        /// </summary>
        /// <param name="tokenId">行為ID</param>
        /// <param name="hour">小時</param>
        /// <param name="func">被觸發的Action執行內容</param>
        public void NpcRegister(string tokenId, int hour, Action func) {
            NpcTimeToken tt = new NpcTimeToken(tokenId, hour, func);

            if (!npcBehaviorTable.ContainsKey(hour)) {
                npcBehaviorTable.Add(hour, new List<List<NpcTimeToken>>());
            }

            // Picks the first batch holding fewer than 100 tokens. With batches of 100 and 37,
            // listIndex is 1; with two full batches it reaches 2, which equals Count, so a new
            // batch is appended.
            int listIndex = 0;
            // In the empty-hour case, listIndex stays 0 and the new list makes Count 1, so the
            // append below does not fire a second time.
            if (npcBehaviorTable[hour].Count == 0) {
                npcBehaviorTable[hour].Add(new List<NpcTimeToken>());
            } else {
                foreach (var tokens in npcBehaviorTable[hour]) {
                    if (tokens.Count < 100)
                        break;
                    listIndex++;
                }
            }

            if (listIndex == npcBehaviorTable[hour].Count) {
                npcBehaviorTable[hour].Add(new List<NpcTimeToken>());
            }

            npcBehaviorTable[hour][listIndex].Add(tt);
        }

        /// <summary>
        /// 撤銷指定NPC的TimeEvent計時器
        /// </summary>
        /// <param name="npcId">NPC identifier.</param>
        public void NpcUnregister(string npcId) {
            if (npcId.IsNullOrEmpty())
                return;
            NpcObjectComponent npc = Game.EntityManager.GetComponent<NpcObjectComponent>(npcId);
            if (npc == null)
                return;
            List<BehaviourItem> bdata = npc.Npc?.BehaviourNodes;
            if (!bdata.HasData())
                return;

            foreach (var data in bdata) {
                // A failure for one behaviour is logged and the loop goes on to the next
                // behaviour.
                try {
                    // Ids are rebuilt as npcId + "_" + behaviour Id, so they only match tokens
                    // that were registered under that same format.
                    string tokenId = npcId + "_" + data.Id;

                    int listIndex = IsBehaviorTokenExist(tokenId, data.Hour);
                    if (listIndex > -1) {
                        NpcTimeToken findToken = npcBehaviorTable[data.Hour][listIndex].Find(t => t.Id.Equals(tokenId, StringComparison.OrdinalIgnoreCase));
                        npcBehaviorTable[data.Hour][listIndex].Remove(findToken);
                        Logger.Log("已成功撤銷" + npcId + "的作息" + data.Id);
                    }
                } catch {
                    Logger.LogError("無法撤銷，因為找不到" + npcId + "對應作息" + data.Id + "，是否有撤銷過了？");
                }
            }
        }

        /// <summary>
        /// 確認NPC行為的TimeToken是否存在並回傳Index。
        /// </summary>
        /// <returns>-1為無註冊列表，可能此小時無註冊行為或已觸發; >=0:則為存在並回傳該行為位於List<List<NpcTimeToken>>的Index</returns>
        /// <param name="tokenId">Token identifier.</param>
        /// <param name="hour">Hour.</param>
        public int IsBehaviorTokenExist(string tokenId, int hour) {
            if (!npcBehaviorTable.ContainsKey(hour))
                return -1;
            if (npcBehaviorTable[hour].Count < 0)
                return -1;

            // Returns the index of the first batch that holds the id, not its position inside that
            // batch, so callers have to search that batch again.
            return npcBehaviorTable[hour].FindIndex(
                            v => v.Exists(
                                y => y.Id.Equals(tokenId)
                            )
                   );

        }
        #endregion
    }

    [System.Serializable]
    public struct TimeToken {
        public static TimeToken Create(string name, GameAction func, DateTime time, int day = 1, int hour = 0) {

            TimeSpan span = new TimeSpan(day, hour, 0, 0);

            return new TimeToken {
                Span = span,
                Time = time + span,
                Name = name,
                Func = func
            };
        }

        public TimeSpan Span { get; set; }
        public DateTime Time { get; set; }

        [MessagePackFormatter(typeof(OutputNodeFormatter<GameAction>))]
        public GameAction Func { get; set; }
        public string Name { get; set; }

        public void Reset(DateTime currentTime) {
            Time = currentTime + Span;
        }

        /// <summary>
        /// 保險用的，沒有判斷是否call過
        /// </summary>
        public void Invoke() {
            Func?.GetValue();
        }
    }
}
