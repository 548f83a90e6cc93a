/*
 * Condition node that reads a blackboard flag as an integer timestamp and compares it with the
 * game clock. GetValue rejects edit mode, an empty flag name and a missing entry, then CheckTime
 * decides whether the stored time has been reached, and checkExist flips that answer.
 */
using System;
using System.ComponentModel;
using System.Globalization;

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
    [Description("旗標/條件/檢查時間旗標")]
    public class CheckTimeBlackboardAction : ConditionNode
    {
        [InputField("旗標名稱")]
        public string flagName;
        [InputField("時間內", true, null)]
        public bool checkExist = false;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;
            if (string.IsNullOrEmpty(flagName)) return false;
            if (!Game.Blackboard.EntryList().ContainsKey(flagName)) return false;
            bool success = CheckTime();
            // With checkExist off, the node is true once the stored time has passed; with it on,
            // it is true only while the stored time is still ahead.
            if (!checkExist) return success;
            return !success;
        }

        public bool CheckTime()
        {
            int FlagIntValue;
            object value = Game.Blackboard.GetEntry(flagName);
            // A non-integer entry is never treated as reached, so CheckTime returns false for it.
            bool IsInt = value is int;
            FlagIntValue = value is int ? (int)value : 0;
            if (IsInt)
            {
                DateTime dt;
                DateTime.TryParseExact(FlagIntValue.ToString(), "yMMddHH", CultureInfo.InvariantCulture, DateTimeStyles.None,out dt);
                ITimeSystem timeSystem = Game.Time;

                if (dt <= timeSystem.CurrentTime)
                    return  true;

            }
            return false;
        }

        public override string ToString()
        {
            return "檢查時間旗標 " + (flagName ?? "NULL") + " " ;
        }
    }
}
