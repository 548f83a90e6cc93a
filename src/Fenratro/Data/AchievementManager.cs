/*
 * Tracks achievement progress on blackboards. The manager is itself the blackboard for
 * achievements whose mode is not OneGame, while OneGame achievements use Game.Blackboard.
 * InitTrigger registers one multi-condition trigger per eligible achievement; when every condition
 * flag reaches its threshold, OnFire removes that trigger, records the achievement, runs its
 * events and sends a hint. LoadData restores this blackboard's entries from the saved file before
 * registering Total-mode triggers, and SaveData writes every entry back together with the stored
 * game flags and winning character.
 */
using Artemis.Blackboard;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Data
{
    public class AchievementManager : BlackBoard
    {
        /// <summary>
        /// Null until LoadData finds a file, or until SetGameFlags, SaveData or
        /// SavePlayerWinnerData creates an empty one.
        /// </summary>
        AchievementSaveData savedData;
        private IDataProvider dataManager;

        /// <summary>
        /// Null when no save data has been loaded or created.
        /// </summary>
        public Character LastPlayerData
        {
            get
            {
                return savedData?.LastCharacter;
            }
        }

        public string CounterSkill
        {
            get
            {
                return savedData?.CounterSKill;
            }
        }

        public AchievementManager(IDataProvider data)
        {
            dataManager = data;
        }

        /// <summary>
        /// Registers triggers for every item of the given mode; the per-item trigger is added
        /// before its start condition is checked, and a failing start condition then disables each
        /// of that item's condition flags.
        /// </summary>
        public void InitTrigger(AchievementMode mode)
        {
            if (dataManager == null)
            {
                Logger.LogError("成就無法設定Trigger，Mode:" + mode + "因為DataManager = null");
                return;
            }

            var list = dataManager.Get<AchievementItem>();

            if (list == null)
            {
                Logger.LogError("成就無法設定Trigger，Mode:" + mode + "因為AchievementItem = null");
                return;
            }

            // Where never returns null; an empty match is caught by the Count check and logged as
            // an error.
            var result = list.Values.Where(ach => ach.Mode == mode);

            if (result == null ||
                result.Count() <= 0)
            {
                Logger.LogError($"成就無法設定Trigger，因為沒有Mode = :{mode} 的Item");
                return;
            }

            foreach (var item in result)
            {
                InitTrigger(item);

                if (item.StartCondition != null &&
                    !item.StartCondition.GetValue<bool>())
                {
                    // 若成就開始條件不成立
                    foreach (var key in item.Condition.Keys)
                    {
                        // The list for a flag collects the id of each achievement that disabled
                        // it, so one flag can be disabled by several items.
                        if (!Game.PlayData.DisabledAchievementFlags.ContainsKey(key))
                        {
                            Game.PlayData.DisabledAchievementFlags.Add(key, new List<string>());
                        }

                        Game.PlayData.DisabledAchievementFlags[key].Add(item.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Skips items with no conditions, items already available, items whose reward flag on this
        /// manager is above 0, and items past their day limit, e.g. DayLimited 5 with day 6;
        /// DayLimited -1 is never skipped.
        /// </summary>
        private void InitTrigger(AchievementItem item)
        {
            if (!item.Condition.HasData())
            {
                return;
            }

            if (Game.PlayData.AvailableAchievement.Exists(id => id == item.Id))
            {
                return;
            }

            // This reads the reward flag from the manager's own entries even for OneGame items.
            if (GetEntry<int>(GameConfig.AchievementRewardTitle + item.Id) > 0)
            {
                return;
            }

            if (item.DayLimited >= 0 && Game.PlayData.DaysFromBeginning > item.DayLimited)
            {
                return;
            }

            // OneGame flags live on the per-game blackboard; every other mode uses this manager,
            // whose entries SaveData persists.
            var bb = item.Mode == AchievementMode.OneGame ? Game.Blackboard : (BlackBoard)this;
            List<string> triggerEntry = new List<string>();

            TriggerMultiCondition trigger;
            foreach (var condition in item.Condition)
            {
                triggerEntry.Add(condition.Key);
            }
            // The id goes first, ahead of the condition keys; OnFire and CheckDayLimited later
            // look triggers up by this id.
            triggerEntry.Insert(0, item.Id);

            // Returns true only when every flag meets its threshold, e.g. {"Kills":10,"Wins":2}
            // with Kills 12 and Wins 1 gives false; an exception while reading any entry is logged
            // and treated as not met.
            Func<bool> condittion = () =>
            {
                foreach (var condition in item.Condition)
                {
                    try
                    {
                        if (bb.GetEntry<int>(condition.Key) < condition.Value)
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        Logger.LogError("檢查成就Trigger條件有誤 : " + item.Id);
                        return false;
                    }
                }
                return true;
            };
            // The trigger acts only on the two enter states, and only when the flag check passes.
            trigger = new TriggerMultiCondition(
                                    (board, state) => (state == TriggerStateType.OnConditionEnter ||
                                            state == TriggerStateType.OnConditionEnterOnce) &&
                                            condittion(),
                                        state => OnFire(state, bb, item),
                                        triggerEntry.ToArray());
            if (trigger != null)
            {
                bb.AddTrigger(trigger);
            }
        }

        /// <summary>
        /// The order inside matters: the trigger is removed first, then the achievement is
        /// recorded, its trigger event runs, the reward flag is set if needed, and the hint is
        /// sent.
        /// </summary>
        private void OnFire(TriggerStateType state, BlackBoard blackboard, AchievementItem item)
        {
            if (state == TriggerStateType.OnConditionEnter ||
                state == TriggerStateType.OnConditionEnterOnce)
            {
                //移除Trigger
                var triggers = blackboard.TriggerList(item.Id);
                // Walks from the end so the loop stays valid if each removal shrinks this list.
                for (int i = triggers.Count - 1; i >= 0; i--)
                {
                    triggers[i].RemoveThisTrigger();
                }
                blackboard.TriggerList().Remove(item.Id);

                if (!Game.PlayData.AvailableAchievement.Exists(str => str == item.Id))
                {
                    Game.PlayData.AvailableAchievement.Add(item.Id);
                }

                // Only Total-mode achievements are added to NewAchievements, and no duplicate
                // check is made here.
                if (item.Mode == AchievementMode.Total)
                {
                    Game.PlayData.NewAchievements.Add(item.Id);
                }

                if (item.TriggerEvent != null)
                {
                    item.TriggerEvent.GetValue();
                }

                // Without a reward event there is nothing to claim, so the reward flag is set at
                // once; InitTrigger skips an item once that flag on the manager is above 0.
                if (item.RewardEvent == null)
                {
                    string reward = GameConfig.AchievementRewardTitle + item.Id;
                    blackboard?.SetEntry(reward, 1);
                }

                Game.Event.Send(new HintEventArgs()
                {
                    Type = HintType.Achievement,
                    StringName = item.Name
                });
            }
        }

        /// <summary>
        /// Removes the triggers of every day-limited item whose limit is below currentDay, e.g.
        /// limit 3 is removed on day 4 and kept on day 3.
        /// </summary>
        public void CheckDayLimited(int currentDay)
        {
            var list = dataManager.Get<AchievementItem>().Where(item => item.Value.DayLimited >= 0).Select(item => item.Value).ToList();
            if (list == null ||
                list.Count <= 0)
            {
                return;
            }

            foreach (var item in list)
            {
                if (item.DayLimited < currentDay)
                {
                    var bb = item.Mode == AchievementMode.OneGame ? Game.Blackboard : (BlackBoard)this;
                    if (bb.TriggerList().ContainsKey(item.Id))
                    {
                        var triggers = bb.TriggerList(item.Id);

                        if (triggers == null)
                        {
                            continue;
                        }

                        // The loop ends only because each RemoveThisTrigger takes its trigger out
                        // of this list; a log line is written per removed trigger.
                        while (triggers.Count > 0)
                        {
                            triggers[triggers.Count - 1].RemoveThisTrigger();
                            Logger.Log($"成就{item.Id}由於超過限制天數{item.DayLimited}天，故被移除Trigger了");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Replaces the flag's value through SetAchievementAction, doing nothing when the flag has
        /// been disabled by a failed start condition.
        /// </summary>
        public void AssignFlag(AchievementMode mode, string flagName, int value)
        {
            if (Game.PlayData.DisabledAchievementFlags.ContainsKey(flagName))
            {
                return;
            }

            new SetAchievementAction()
            {
                mode = mode,
                flagName = flagName,
                value = value,
                method = SetFlagAction.Method.Assign
            }.GetValue();
        }

        /// <summary>
        /// Adds value (default 1) to the flag, with the same disabled-flag check as AssignFlag.
        /// </summary>
        public void SetFlag(AchievementMode mode, string flagName, int value = 1)
        {
            if (Game.PlayData.DisabledAchievementFlags.ContainsKey(flagName))
            {
                return;
            }

            new SetAchievementAction()
            {
                mode = mode,
                flagName = flagName,
                value = value,
                method = SetFlagAction.Method.Add
            }.GetValue();
        }

        /// <summary>
        /// Unlike the flag setters, this checks no disabled list before adding.
        /// </summary>
        public void SetAreaFriendly(Area area, int value)
        {
            new SetAreaFriendlyAction()
            {
                area = area,
                value = value,
                method = SetFlagAction.Method.Add
            }.GetValue();
        }

        /// <summary>
        /// Copies the dictionary so later changes by the caller do not reach the saved data;
        /// nothing is written until SaveData.
        /// </summary>
        public void SetGameFlags(Dictionary<string, int> dic)
        {
            if (savedData == null)
            {
                savedData = new AchievementSaveData();
            }

            savedData.GameStartedFlag = new Dictionary<string, int>(dic);
            Logger.Log("成功儲存遊戲內旗標");
        }

        /// <summary>
        /// Replays the stored game flags onto Game.Blackboard once, then clears them and saves so
        /// they are not applied again.
        /// </summary>
        public void ApplyGameFlag()
        {
            bool isSave = false;
            if (savedData != null && savedData.GameStartedFlag.HasData())
            {
                foreach (var item in savedData.GameStartedFlag)
                {
                    if (item.Key.Equals("GameDifficulty"))
                    {
                        // The stored value is one above the enum value, e.g. a stored 1 becomes
                        // (GameDifficulty)0.
                        Game.PlayData.Difficulty = (GameDifficulty)(item.Value - 1);
                        continue;
                    }
                    Game.Blackboard.SetEntry(item.Key, item.Value);
                    Logger.Log("成功解回一個旗標到GameBlackboard");
                }
                savedData.GameStartedFlag.Clear();
                isSave = true;
            }

            if (isSave)
            {
                SaveData();
            }
        }

        /// <summary>
        /// Reads every entry on this blackboard as an int and writes them, with the rest of
        /// savedData, to the platform's achievement file; any exception is logged and swallowed.
        /// </summary>
        public void SaveData()
        {
            try
            {
                Dictionary<string, int> dic = new Dictionary<string, int>();

                foreach (var item in EntryList())
                {
                    dic.Add(item.Key, GetEntry<int>(item.Key));
                }
                
                if (savedData == null)
                {
                    savedData = new AchievementSaveData();
                }
                savedData.AchievementFlags = new Dictionary<string, int>(dic);

                string file = "AchievementSaveData.json";
                Game.Platform.SaveAchievementFile(savedData, file);
            }
            catch (Exception e)
            {
                Logger.LogError("儲存成就相關旗標出問題，請洽程式");
                Logger.LogError(e.Message);
            }
        }

        public void LoadData()
        {
            try
            {
                // Clearing first stops entries from an earlier load or session from surviving into
                // the new state.
                EntryList().Clear();

                string file = "AchievementSaveData.json";
                savedData = Game.Platform.LoadAchievementFile(file);

                // With no saved file, Total-mode triggers are still registered against empty
                // flags.
                if (savedData == null)
                {
                    InitTrigger(AchievementMode.Total);
                    return;
                }

                foreach (var item in savedData.AchievementFlags)
                {
                    SetEntry(item.Key, item.Value);
                }

                InitTrigger(AchievementMode.Total);
            }
            catch (Exception e)
            {
                Logger.LogError("讀取全域成就相關旗標出問題，請洽程式");
                Logger.LogError(e.Message);
            }
        }

        /// <summary>
        /// Stores the current player and their skill counter as the last winning character, then
        /// saves right away.
        /// </summary>
        public void SavePlayerWinnerData()
        {
            var player = Game.PlayData.Player;
            var counterSkill = Game.PlayData.SkillCounter[GameConfig.PlayerTag];

            if (savedData == null)
            {
                savedData = new AchievementSaveData();
            }

            savedData.LastCharacter = player;
            savedData.CounterSKill = counterSkill;
            SaveData();

            Logger.Log("更新破關角色資料");
        }
    }
}
