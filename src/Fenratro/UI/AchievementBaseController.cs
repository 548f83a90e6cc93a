/*
 * Backs the achievement screens: subclasses fill their item collections in LoadAchievement, and
 * the UI then calls UpdateView, UpdateCell and the click handlers, which answer through the public
 * Action callbacks. The protected helpers read progress from one of two flag stores, chosen by
 * currentMode. OneGame reads the per-game blackboard and Total reads the achievement manager.
 * currentMode is therefore assigned in LoadAchievement before any helper runs. Also covered here
 * are the achieved and claimed checks, the visibility and time-limit filters, and the list
 * ordering.
 */
using Artemis.Blackboard;

using Fenratro.Data;
using Fenratro.Utility;

using System;
using System.Collections.Generic;
using System.Linq;



namespace Fenratro.UI
{
    /// <summary>
    /// Holds the two flag stores, the data provider and the string table given at construction,
    /// plus the currently selected mode and tab.
    /// </summary>
    public abstract class AchievementBaseController
    {
        protected IDataProvider dataManager;
        protected AchievementManager achievementManager;
        protected BlackBoard gameBlackboard;
        protected StringTableController StringTable;

        /// <summary>
        /// View hooks that the UI assigns; every call site checks them with ?.Invoke, so any of
        /// them may stay unassigned.
        /// </summary>
        public Action<AchievementType> SetTabNew;
        public Action<bool> ShowCollectionList;
        public Action<int> OnUpdateView;
        public Action ResetScroll;

        /// <summary>
        /// Set by each subclass's LoadAchievement; GetCurrentValue and GetRewardState use it to
        /// choose between the game blackboard and the achievement manager.
        /// </summary>
        protected AchievementMode currentMode;
        protected AchievementType currentType;

        public AchievementBaseController(IDataProvider data, BlackBoard blackboard, AchievementManager achievement, StringTableController stringTableController)
        {
            dataManager = data;

            gameBlackboard = blackboard;
            achievementManager = achievement;
            StringTable = stringTableController;
        }

        /// <summary>
        /// 讀取成就資料
        /// </summary>
        /// <param name="mode">總成就/本次成就</param>
        public virtual void LoadAchievement(AchievementMode mode)
        {
        }

        /// <summary>
        /// 更新UI
        /// </summary>
        public virtual void UpdateView()
        {
        }

        /// <summary>
        /// 給予單個UI Cell資料的方法
        /// </summary>
        /// <param name="cell">UIScrollCln</param>
        /// <param name="idx">索引</param>
        public virtual void UpdateCell(UIScrollCellBase cell, int idx)
        {
        }

        /// <summary>
        /// 對單個UI Cell資料給予事件的方法
        /// </summary>
        /// <param name="idx">索引</param>
        public virtual void OnCellClicked(int idx)
        {
        }

        public virtual void OnCellSelect(UIScrollCellBase cell, int idx)
        {
        }

        public virtual void OnCellDeselect()
        {
        }

        /// <summary>
        /// 成就分類被點選
        /// </summary>
        /// <param name="type"></param>
        public virtual void OnTabClicked(AchievementType type)
        {
            // The tab must be stored before UpdateView runs, because overrides of UpdateView read
            // currentType to pick which list to count.
            currentType = type;
            UpdateView();
        }

        public void OnTabChange(int idx)
        {
            // The int is cast without a range check, so an index outside AchievementType still
            // reaches OnTabClicked.
            AchievementType type = (AchievementType)idx;
            OnTabClicked(type);
        }

        public int PreviousOrNext(int i)
        {
            // Adds the offset to the current tab and keeps the result only if it is a defined enum
            // value; for example, with values 0..3 and current tab 3, passing +1 gives 4 and
            // returns -1.
            int index = (int)currentType + i;

            bool has = false;
            foreach (object value in Enum.GetValues(typeof(AchievementType)))
            {
                if ((int)value == index)
                {
                    has = true;
                    break;
                }
            }

            if (!has)
            {
                return -1;
            }
            return index;
        }

        /// <summary>
        /// 取得旗標目前數值
        ///
        /// 如果讀不到就會回傳(int)0
        /// </summary>
        /// <param name="flagName">旗標名稱</param>
        /// <returns>旗標目前數值</returns>
        protected int GetCurrentValue(string flagName)
        {
            // OneGame progress lives on the per-game blackboard; every other mode reads the
            // achievement manager. A null store yields 0.
            var flags = (currentMode == AchievementMode.OneGame) ? gameBlackboard : achievementManager;
            if (flags == null) { return 0; }

            return flags.GetEntry<int>(flagName);
        }

        /// <summary>
        /// 取得與條件相關的旗標值
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        protected int GetCurrentValue(Dictionary<string, int> condition)
        {
            // Sums the current value of every flag named in the condition, ignoring the targets;
            // with flags A=1 and B=2 the result is 3.
            if (!condition.HasData()) { return 0; }

            int currentValue = 0;
            foreach (var pair in condition)
            {
                int value = GetCurrentValue(pair.Key);
                currentValue += value;
            }
            return currentValue;
        }

        /// <summary>
        /// 取得旗標目標值
        ///
        /// 如果讀不到就會回傳(int)0
        /// </summary>
        /// <param name="condition">條件</param>
        /// <returns>旗標目標數值</returns>
        protected int GetTarget(Dictionary<string, int> condition)
        {
            // Sums the target values only, so {A:3, B:2} gives 5, which UpdateCell shows as the
            // progress total next to GetCurrentValue.
            if (!condition.HasData()) { return 0; }

            var value = condition.Values;
            return value.Sum();
        }

        /// <summary>
        /// 取得成就是否達成條件的判斷式
        /// </summary>
        /// <param name="item">含有成就資料的AchievementItem</param>
        /// <returns>是否達成條件</returns>
        protected bool GetAchieveState(AchievementItem item)
        {
            // Per-game achievements are not checked against flags; they count as achieved only
            // when their id is in the play data's AvailableAchievement list.
            if (item.Mode == AchievementMode.OneGame)
            {
                return Game.PlayData.AvailableAchievement.Exists(str => str == item.Id);
            }
            else
            {
                // 沒有需判斷條件，表示拿到就是成就已達成
                if (!item.Condition.HasData()) { return true; }

                // Every condition must reach its own target; the loop stops at the first flag
                // below target, so the result is that comparison.
                bool achieved = true;

                foreach (var pair in item.Condition)
                {
                    int value = GetCurrentValue(pair.Key);
                    int target = pair.Value;

                    achieved = value >= target;


                    // 只要一個false則直接回傳
                    if (!achieved)
                    {
                        break;
                    }
                }

                return achieved;
            }
        }

        /// <summary>
        /// 取領獎狀態(已領過:true,未領過:false)
        /// </summary>
        /// <param name="id">旗標</param>
        /// <returns>獎勵是否已領取過</returns>
        protected bool GetRewardState(string id)
        {
            var flags = (currentMode == AchievementMode.OneGame) ? gameBlackboard : achievementManager;
            if (flags == null) { return false; }

            // A reward counts as claimed only when the prefixed flag holds exactly 1, the value
            // OnCellClicked in the subclasses writes after the reward event runs.
            string rewardFlag = GameConfig.AchievementRewardTitle + id;
            return flags.GetEntry<int>(rewardFlag) == 1;
        }

        /// <summary>
        /// 確認是否符合成就能夠顯示的條件
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected bool CheckShownBaseValue(AchievementItem item)
        {
            // A ShownBaseValue of zero or less, or no condition, means the item is always visible.
            if (item.ShownBaseValue <= 0)
            {
                return true;
            }

            if (!item.Condition.HasData())
            {
                return true;
            }

            // Unlike GetAchieveState, a single flag is enough here: with ShownBaseValue 5 and
            // flags A=2, B=7, the item becomes visible once B is reached.
            bool closed = false;

            foreach (var pair in item.Condition)
            {
                int value = GetCurrentValue(pair.Key);
                int target = item.ShownBaseValue;

                closed = value >= target;


                // 只要一個true則直接回傳
                if (closed)
                {
                    break;
                }
            }

            return closed;
        }

        /// <summary>
        /// 成就是否已啟用
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected bool IsAchievementStarted(string id)
        {
            // Total mode never disables items; in OneGame an id listed under any key of
            // DisabledAchievementFlags is hidden.
            if (currentMode == AchievementMode.Total) { return true; }

            var disabledFlag = Game.PlayData.DisabledAchievementFlags;

            foreach (var key in disabledFlag.Keys)
            {
                var flag = disabledFlag[key];
                if (flag.Exists(value => value.Equals(id)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 決定是否要把逾時的成就顯示出來
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected bool IsAchievementTimeOut(AchievementItem item)
        {
            // A DayLimited of -1 means no time limit.
            if (item.DayLimited == -1)
            {
                return false;
            }

            int days = Game.PlayData.DaysFromBeginning;

            // The limit day itself still counts as in time: with DayLimited 10, day 10 gives false
            // and day 11 gives true.
            return item.DayLimited < days;
        }

        /// <summary>
        /// 排除掉沒Reward的成就ID
        /// NewAchievement.json中的ID若無對應的成就文字資料
        /// 如果曾拿資料(獲得過成就，但現在成就文字刪除了)就會跳錯誤，印出找不到ID，請重新開始遊戲清除完這個ID就可避免
        /// </summary>
        public void ClearNoRewardItem()
        {
            List<string> newItems = Game.PlayData.NewAchievements;

            if (newItems.HasData())
            {
                // Ids are gathered first and removed afterwards, because removing from
                // NewAchievements while enumerating it would make the foreach throw.
                List<string> removeId = new List<string>();
                foreach (var id in newItems)
                {
                    //避免讀到沒有Event的成就項目
                    AchievementItem item = dataManager.Get<AchievementItem>(id);
                    if (item == null)
                    {
                        Logger.LogError("找不到ID = " + id + "的成就，是否文本中的成就被刪除了？");
                        removeId.Add(id);
                        continue;
                    }
                    // Items with no reward event are dropped from the new list, since there is
                    // nothing to claim for them.
                    if (item.RewardEvent == null)
                    {
                        removeId.Add(id);
                    }
                }
                if (removeId.Count > 0)
                {
                    foreach (var id in removeId)
                    {
                        Game.PlayData.NewAchievements.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// 成就項目排序
        /// 可領獎->未達成->已領獎
        /// </summary>
        /// <param name="before"></param>
        /// <returns></returns>
        protected List<AchievementItem> OrderBy(List<AchievementItem> before)
        {
            if (!before.HasData())
            {
                return before;
            }
            else
            {
                // False sorts before true, so unclaimed items come first; among those, achieved
                // items lead because of the descending order, and ties are broken by Id. The
                // result is a new list, and callers must assign it back.
                return before.OrderBy(data => GetRewardState(data.Id))
                                   .ThenByDescending(data => GetAchieveState(data))
                                   .ThenBy(data => data.Id)
                                   .ToList();
            }
        }
    }
}
