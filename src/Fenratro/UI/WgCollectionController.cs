/*
 * Drives the Collection tab. LoadAchievement applies the same mode, start, visibility and time
 * filters as the regular controller, but keeps only Collection items in one flat list. Selecting a
 * cell draws that item's node graph through the CreateNode, UpdateGraphImage and ShowGraph
 * callbacks, and deselecting clears the nodes. Reward claiming is the same confirm-dialog flow as
 * in the regular controller.
 */
using Fenratro.Data;


using System;
using System.Collections.Generic;
using Artemis.Blackboard;
using UnityEngine;
using Fenratro.Utility;
using System.Linq;

namespace Fenratro.UI
{
    /// <summary>
    /// 御華園控制器
    /// </summary>
    public class WgCollectionController : AchievementBaseController
    {
        /// <summary>
        /// Graph callbacks for the UI: show or hide the graph, add one node (sprite, position,
        /// unlocked), clear all nodes, and set the background.
        /// </summary>
        public Action<bool> ShowGraph;
        public Action<Sprite, Vector2, bool> CreateNode;
        public Action ClearNode;
        public Action<Sprite> UpdateGraphImage;

        /// <summary>
        /// Starts empty, so UpdateView reports a count of 0 until LoadAchievement fills the list.
        /// </summary>
        private List<AchievementItem> achievementList = new List<AchievementItem>();

        public WgCollectionController(IDataProvider data, BlackBoard blackboard, AchievementManager achievement, StringTableController stController)
            : base(data, blackboard, achievement, stController)
        {
        }

        #region Override
        public override void LoadAchievement(AchievementMode mode)
        {
            // Set before filtering, because the helper checks read the flag store chosen by
            // currentMode.
            currentMode = mode;

            //要收集的成就
            achievementList = new List<AchievementItem>();

            using (var iter = dataManager.Get<AchievementItem>().GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var item = iter.Current;

                    //依總成就或本次成就切換
                    if (item.Value.Mode != currentMode) { continue; }

                    //跳過戰役相關成就
                    if (!IsAchievementStarted(item.Key)) { continue; }

                    //是否顯示成就
                    if (!CheckShownBaseValue(item.Value) && !GetAchieveState(item.Value))
                    {
                        continue;
                    }

                    //是否timeout
                    if (IsAchievementTimeOut(item.Value) && !GetAchieveState(item.Value))
                    {
                        continue;
                    }

                    //不是收集類型
                    if (item.Value.Type != AchievementType.Collection)
                    {
                        // Only Collection items are kept; every other type is listed by
                        // AchievementController.
                        continue;
                    }

                    //是收集類型加入相關類別
                    achievementList.Add(item.Value);

                    //秀小紅點
                    if (Game.PlayData.NewAchievements.Exists(id => id == item.Value.Id))
                    {
                        SetTabNew?.Invoke(item.Value.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the single collection list no matter which tab value is stored.
        /// </summary>
        public override void UpdateView()
        {
            OnUpdateView?.Invoke(achievementList.Count);
            ResetScroll?.Invoke();
        }

        public override void UpdateCell(UIScrollCellBase cell, int idx)
        {
            // An empty list or an index past its end leaves the cell untouched.
            if (!achievementList.HasData())
            {
                return;
            }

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
                progressValue = -99;
                progressTotal = -99;
            }

            // currentType is Collection here only after OnTabClicked has stored it through the
            // base class.
            object[] data = { id, currentType, icon, name, description, state, rewardDescription, reward, progressValue, progressTotal };
            cell.SetCellView(data);
        }

        public override void OnCellSelect(UIScrollCellBase cell, int idx)
        {
            if (!achievementList.HasData())
            {
                return;
            }

            if (idx >= achievementList.Count)
            {
                return;
            }

            var item = achievementList[idx];
            List<AchievementNodeInfo> graphList = item.Graph;

            // An item with no graph hides the graph area and creates no nodes.
            if(!graphList.HasData())
            {
                ShowGraph?.Invoke(false);
                return;
            }
            ShowGraph?.Invoke(true);

            int count = 0;
            int unlockedNodeCount = 0;

            foreach (var node in graphList)
            {
                // Each node's icon is loaded from the achievement icon path first; if that gives
                // null, the general icon path is tried.
                string nodePath = string.Format(GameConfig.AchievementIconPath, node.iconName);

                Sprite sprite = Game.Resource.Load<Sprite>(nodePath);

                if(sprite == null)
                {
                    string path = string.Format(GameConfig.IconPath, node.iconName);

                    sprite = Game.Resource.Load<Sprite>(path);
                }

                Vector2 position = new Vector2(node.PositionX, node.PositionY);

                bool cond = false;

                // A node is unlocked when its flag reaches the target stored under the same id in
                // the item's condition. For example, with target 3 and flag 4 it is unlocked.
                if(item.Condition.ContainsKey(node.Id))
                {
                    var condition = item.Condition[node.Id];

                    // The flag store is chosen by the item's mode, not by currentMode.
                    cond = (item.Mode == AchievementMode.OneGame) ? gameBlackboard.GetEntry<int>(node.Id) >= condition :
                                                                    achievementManager.GetEntry<int>(node.Id) >= condition;
                }
                else
                {
                    // A node with no matching condition key is logged and skipped, so no node is
                    // created for it.
                    Logger.LogError("成就" + item.Id + "填的成就樹Graph的json找不到ID = " + node.Id + "的Condition旗標");
                    continue;
                }

                CreateNode?.Invoke(sprite, position, cond);
                count = cond ? count + 1 : count;
                unlockedNodeCount++;
            }
            // The background is set once, after every node has been handled.
            UpdateGraphImage?.Invoke(item.GraphBackground);
        }

        public override void OnCellDeselect()
        {
            // Deselecting only removes the nodes; the graph visibility set in OnCellSelect stays
            // as it was.
            ClearNode?.Invoke();
        }

        public override void OnTabClicked(AchievementType type)
        {
            // Any other tab hides the collection list and returns without changing currentType or
            // refreshing.
            if (type != AchievementType.Collection)
            {
                ShowCollectionList?.Invoke(false);
                return;
            }

            if (achievementList.HasData())
            {
                // The sorted copy replaces the list, so later indexes from UpdateCell and clicks
                // follow the new order.
                achievementList = OrderBy(achievementList);
            }

            base.OnTabClicked(type);
        }
        #endregion

        public override void OnCellClicked(int idx)
        {
            // An index past the end is ignored before the same three claim checks as in the
            // regular controller: achieved, has a reward event, not yet claimed.
            if (idx >= achievementList.Count)
            {
                return;
            }

            var item = achievementList[idx];

            if (item == null)
            {
                return;
            }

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

            // When confirmed, the callback runs the reward event, writes 1 to the reward flag in
            // the store for the item's mode, clears the new marker and refreshes the view.
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    item.RewardEvent.GetValue<bool>();

                    string rewardFlag = GameConfig.AchievementRewardTitle + item.Id;
                    // The store is chosen by the item's mode rather than by currentMode.
                    BlackBoard flags = (item.Mode == AchievementMode.OneGame) ? gameBlackboard : achievementManager;
                    if (flags != null)
                    {
                        flags.SetEntry<int>(rewardFlag, 1);
                    }

                    Game.PlayData.NewAchievements.Remove(item.Id);

                    UpdateView();
                }
            };
            string WillGetReward = StringTable.GetValue("UIAchievementRewardMsg");
            Game.UI.ShowDialog(string.Empty, WillGetReward, callback, useCancel: false);
        }

        /// <summary>
        /// Returns the sum of the current flag values and the sum of the targets, in that order.
        /// With {A:3, B:2} and flags A=1, B=2, the result is (3, 5).
        /// </summary>
        private (int state, int flag) GetConditionState(Dictionary<string, int> condition)
        {
            // No condition, or no store for the current mode, gives (0, 0).
            if (!condition.HasData()) { return (0, 0); }

            var flags = (currentMode == AchievementMode.OneGame) ? gameBlackboard : achievementManager;
            if (flags == null) { return (0, 0); }

            int current = 0, target = 0;

            foreach (KeyValuePair<string, int> pair in condition)
            {
                int value = flags.GetEntry<int>(pair.Key);

                current += value;
                target += pair.Value;

            }
            return (current, target);
        }
    }
}
