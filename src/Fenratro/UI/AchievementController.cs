/*
 * Builds the regular achievement tabs. LoadAchievement filters every AchievementItem by mode,
 * start state, visibility and time limit, skips the Collection type, and groups the rest into one
 * list per AchievementType. Tab clicks sort the chosen list and refresh the scroll view, and
 * UpdateCell feeds each cell from that list. A cell click claims the reward through a confirm
 * dialog. LoadAchievement must run before the other members, because it creates achievementDict.
 */
using Fenratro.Data;


using System;
using System.Collections.Generic;
using Artemis.Blackboard;
using UnityEngine;



namespace Fenratro.UI
{
    /// <summary>
    /// 一般成就控制器
    /// </summary>
    public class AchievementController : AchievementBaseController
    {
        //每一個TAB會顯示什麼成就項目
        private Dictionary<AchievementType, List<AchievementItem>> achievementDict;

        public AchievementController(IDataProvider data, BlackBoard blackboard, AchievementManager achievement, StringTableController stController)
            : base(data, blackboard, achievement, stController)
        {
        }

        #region Override
        //分類,成就列表
        public override void LoadAchievement(AchievementMode mode)
        {
            // Assigned first because the filter helpers below read currentMode to choose their
            // flag store.
            currentMode = mode;

            //要收集的成就
            achievementDict = new Dictionary<AchievementType, List<AchievementItem>>();

            using (var iter = dataManager.Get<AchievementItem>().GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    // Each entry is a key/value pair whose key is the achievement id used by
                    // IsAchievementStarted.
                    var item = iter.Current;

                    //依總成就或本次成就切換
                    if (item.Value.Mode != currentMode) { continue; }

                    //跳過戰役相關成就
                    if (!IsAchievementStarted(item.Key)) { continue; }

                    //是否顯示成就
                    if (!CheckShownBaseValue(item.Value) && !GetAchieveState(item.Value))
                    {
                        // Items whose visibility threshold is not met stay hidden unless they are
                        // already achieved.
                        continue;
                    }

                    //是否timeout
                    if (IsAchievementTimeOut(item.Value) && !GetAchieveState(item.Value))
                    {
                        // Expired items are still listed if they were achieved in time.
                        continue;
                    }

                    //跳過收集類型
                    if (item.Value.Type == AchievementType.Collection)
                    {
                        // Collection items belong to WgCollectionController and are not grouped
                        // here.
                        continue;
                    }

                    //沒有該分類則創個新的List
                    if (!achievementDict.ContainsKey(item.Value.Type))
                    {
                        achievementDict.Add(item.Value.Type, new List<AchievementItem>());
                    }

                    //加入相關類別
                    achievementDict[item.Value.Type].Add(item.Value);

                    //秀小紅點
                    if (Game.PlayData.NewAchievements.Exists(id => id == item.Value.Id))
                    {
                        // Fires once per matching item, so a tab can be flagged several times
                        // during one load.
                        SetTabNew?.Invoke(item.Value.Type);
                    }
                }
            }

            // Loading always resets the selection to the Normal tab.
            currentType = AchievementType.Normal;
        }

        public override void UpdateView()
        {
            // Adding an empty list for a tab with no items lets UpdateCell and OnCellClicked look
            // up the key safely, and reports a count of 0.
            if (!achievementDict.ContainsKey(currentType))
            {
                achievementDict.Add(currentType, new List<AchievementItem>());
            }

            var achievementList = achievementDict[currentType];

            OnUpdateView?.Invoke(achievementList.Count);

            // Resetting the scroll after the count change returns the view to the top of the new
            // list.
            ResetScroll?.Invoke();
        }

        public override void UpdateCell(UIScrollCellBase cell, int idx)
        {
            if (!achievementDict.ContainsKey(currentType))
            {
                return;
            }

            var achievementList = achievementDict[currentType];

            if (idx >= achievementList.Count)
            {
                return;
            }

            var achievementData = achievementList[idx];

            if (achievementData == null)
            {
                return;
            }

            string id = achievementData.Id;
            Sprite icon = achievementData.Image;
            string name = achievementData.Name;
            string description = achievementData.Description;
            string rewardDescription = achievementData.RewardDescription;
            bool state = GetAchieveState(achievementData);
            bool reward = GetRewardState(id);

            int progressValue = GetCurrentValue(achievementData.Condition);
            int progressTotal = GetTarget(achievementData.Condition);

            if (achievementData.HideContent && !state)
            {
                description = "？？？？？";
                rewardDescription = "？？？？";
                // -99 is passed in both progress slots for hidden, unachieved items, alongside the
                // masked texts.
                progressValue = -99;
                progressTotal = -99;
            }

            // SetCellView receives the values by position, so this order must match what the cell
            // expects.
            object[] data = { id, currentType, icon, name, description, state, rewardDescription, reward, progressValue, progressTotal };
            cell.SetCellView(data);
        }

        public override void OnTabClicked(AchievementType type)
        {
            // The Collection tab only asks the UI to show the collection list, leaving currentType
            // unchanged.
            if (type == AchievementType.Collection)
            {
                ShowCollectionList?.Invoke(true);
            }
            else
            {
                if (achievementDict.ContainsKey(type))
                {
                    // The tab's list is re-sorted on every click, so claim states changed since
                    // the last visit are reflected before the base refresh.
                    achievementDict[type] = OrderBy(achievementDict[type]);
                }

                base.OnTabClicked(type);
            }
        }
        #endregion

        public override void OnCellClicked(int idx)
        {
            var achievementList = achievementDict[currentType];

            var item = achievementList[idx];

            if (item == null)
            {
                return;
            }

            // A reward needs three things: the achievement is achieved, it has a reward event, and
            // it has not been claimed yet. Each failed check only logs a message.
            if (!GetAchieveState(item))
            {
                Logger.Log("沒達成");
                return;
            }

            if (item.RewardEvent == null)
            {
                Logger.Log("沒獎勵");
                return;
            }

            if (GetRewardState(item.Id))
            {
                Logger.Log("領過了");
                return;
            }

            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    // The reward event runs first, and the claimed flag is then written as 1 so
                    // that GetRewardState reports it as taken.
                    item.RewardEvent.GetValue<bool>();

                    string rewardFlag = GameConfig.AchievementRewardTitle + item.Id;
                    // The store is chosen by the item's own mode, not by currentMode.
                    BlackBoard flags = (item.Mode == AchievementMode.OneGame) ? gameBlackboard : achievementManager;
                    if (flags != null)
                    {
                        flags.SetEntry<int>(rewardFlag, 1);
                    }

                    // Removing the id clears its new marker; UpdateView then refreshes the count
                    // and scroll.
                    Game.PlayData.NewAchievements.Remove(item.Id);

                    UpdateView();
                }
            };
            string WillGetReward = StringTable.GetValue("UIAchievementRewardMsg");
            // The dialog offers no cancel button, and the reward is granted only when the callback
            // receives true.
            Game.UI.ShowDialog(string.Empty, WillGetReward, callback, useCancel: false);
        }
    }
}
