/*
 * Flag nodes for achievements and play count. SetAchievementAction writes an integer flag to the
 * per-game blackboard in OneGame mode, or otherwise to the achievement blackboard. In the latter
 * case it then pushes progress for each achievement whose condition names the flag and saves.
 * CheckAchievementAction reads the flag from the matching blackboard for the base comparison.
 * CheckEndingCountAction derives the playthrough number from the ending flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Artemis;
using Artemis.Attributes;
using Artemis.Blackboard;
using Antlr4.Runtime.Misc;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Video;
using UnityEngine.UI;
using Fenratro;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using Fenratro.Flow;
using Fenratro.Features;
using Fenratro.Platform;

namespace Fenratro.Flow
{
    [Description("旗標/設定/設定成就旗標")]
    public class SetAchievementAction : SetFlagAction
    {
        [InputField("成就模式")]
        public AchievementMode mode;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            // OneGame mode touches only Game.Blackboard, with no platform update and no save.
            if (mode == AchievementMode.OneGame) return SetValue(Game.Blackboard);

            bool success = SetValue(Game.Achievement);
            // The platform result is ignored, so success reflects only the blackboard write.
            SetPlatformValue();
            Game.Achievement.SaveData();
            return success;
        }

        private bool SetValue(BlackBoard blackboard)
        {
            if (blackboard == null) return false;
            try
            {
                // The current value is read first. Clear removes the entry, and the other listed
                // methods write their result back; a method not listed rewrites the value
                // unchanged. Any exception returns false.
                int value = blackboard.GetEntry<int>(flagName);
                switch (method)
                {
                    case Method.Clear:
                        blackboard.RemoveEntry(flagName);
                        return true;
                    case Method.Add:
                        value += this.value;
                        break;
                    case Method.Sub:
                        value -= this.value;
                        break;
                    case Method.Assign:
                        value = this.value;
                        break;
                }
                blackboard.SetEntry<int>(flagName, value);
                return true;
            }
            catch { }
            return false;
        }

        private bool SetPlatformValue()
        {
            try
            {
                IPlatform platform = Game.Platform;
                if (platform == null)
                {
                    Logger.LogError("設定平台成就，找不到對應的成就平台 (UnityEditor可以無視)");
                    return false;
                }
                List<AchievementItem> items = GetItems(flagName);
                if (!items.HasData())
                {
                    Logger.LogError($"設定平台成就，但找不到任何達成條件含有旗標{flagName}的成就");
                    return false;
                }
                // Progress is the sum of all the achievement's condition flags, capped at the sum
                // of their targets. For example, condition {A:1, B:2} with A=1 and B=3 gives 4,
                // which is reported as 3 of 3.
                foreach (AchievementItem item in items)
                {
                    int value = GetCurrentValue(item.Condition);
                    int target = GetTarget(item.Condition);
                    value = value > target ? target : value;
                    platform.SetAchievement(item.Id, value, target);
                }
                return true;
            }
            catch {}
            return false;
        }

        private List<AchievementItem> GetItems(string flag)
        {
            IDataProvider provider = Game.Data;
            return provider.Get<AchievementItem>().Values.Where(item => item.Condition.ContainsKey(flag)).ToList();
        }

        private int GetCurrentValue(Dictionary<string, int> condition)
        {
            if (!condition.HasData()) return 0;
            BlackBoard blackboard = Game.Achievement;
            int value = 0;
            foreach (KeyValuePair<string, int> pair in condition)
            {
                int currentValue = blackboard.GetEntry<int>(pair.Key);
                value += currentValue;
            }
            return value;
        }

        private int GetTarget(Dictionary<string, int> condition)
        {
            if (!condition.HasData()) return 0;
            return condition.Values.Sum();
        }

        public override string ToString()
        {
            return "設定成就旗標 " + (flagName ?? "NULL") + " " + method + " " + value;
        }
    }

    [Description("旗標/條件/檢查成就旗標")]
    public class CheckAchievementAction : AbsCheckFlagAction
    {
        [InputField("成就模式")]
        public AchievementMode mode;

        protected override int GetFlag()
        {
            // Outside play mode it returns int.MinValue; a missing blackboard or flag counts as 0.
            if (!Application.isPlaying) return int.MinValue;
            if (mode == AchievementMode.OneGame)
            {
                if (Game.Blackboard?.EntryList().ContainsKey(flagName) != true)
                {
                    return 0;
                }
                else
                {
                    return Game.Blackboard.GetEntry<int>(flagName);
                }
            }
            if (Game.Achievement?.EntryList().ContainsKey(flagName) != true)
            {
                return 0;
            }
            else
            {
                return Game.Achievement.GetEntry<int>(flagName);
            }
        }

        public override string ToString()
        {
            return "檢查旗標 " + (flagName ?? "NULL") + " " + op + " " + value;
        }
    }

    [Description("旗標/條件/檢查當前遊戲週目")]
    public class CheckEndingCountAction : ConditionNode
    {
        [InputField("比較")]
        public Operator op = Operator.Equal;
        [InputField("週目數 (第一次玩叫做一週目)")]
        public int value;

        private const int StartIndex = 1;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            // The count starts at 1 and adds AA_End01 to AA_End04. With End01=1 and End03=2 it is
            // 4, the fourth playthrough.
            int count = StartIndex;
            for (int i = 1; i < 5; i++)
            {
                string endingName = $"AA_End0{i}";
                count += Game.Achievement.GetEntry<int>(endingName);
            }
            switch (op)
            {
                case Operator.Equal:
                    return value == count;
                case Operator.NotEqual:
                    return value != count;
                // GreaterThen is true when the current count exceeds value, so each case reads as
                // "count op value".
                case Operator.GreaterThen:
                    return value < count;
                case Operator.LessThen:
                    return value > count;
                default:
                    return false;
            }
        }

        public override string ToString()
        {
            return $"檢查當前週目是否{op.ToString()}{value}";
        }
    }
}
