/*
 * Turns a `HintEventArgs` into a localized message and shows it in the hint UI. `OnEvent` builds
 * the text from string-table entries: a format keyed by the hint type, an optional state prefix,
 * and an extra string that is either raw or looked up depending on the type. It writes the result
 * back into `StringName` and passes the args to `UIHint`.
 */
using Fenratro.Data;
using Fenratro.UI;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Events
{
    public enum HintType
    {
        GetInventory,
        GetMoney,
        GetExploration,
        LearnDrug,
        LearnCook,
        LearnForge,
        LevelUp,
        TeammmateJoin,
        TeammmateLeave,
        NicknameUnlocked,
        Achievement,
        AchievementStart,
        FallAndHurt, 
        FoodBufferDisappeared, 
        Money,
        Inventory,
        Exp,
        StealInventoryNull,
        StealProbabilityZero,
        StealTodayDontSteal,
        StealTooFar,
        StealAnimal,
        AreaFriendlyUp,
        AreaFriendlyDown,
        PropertyUp,
        PropertyDown,
        TeamFull,
        MadnessUp,
        MadnessDown,
        MoralUp,
        MoralDown,
        YinAndYangUp,
        YinAndYangDown,
        FallAndDie,
    }
    public class HintEventArgs : EventArgs
    {
        public HintType Type { get; set; }
        public string StateName { get; set; }
        public string StringName { get; set; }
        public string Value { get; set; }
    }
    public class HintEventHandler : GlobalEventHandler<HintEventArgs>
    {
        UIManager ui;
        Dictionary<string,StringTableItem> data;

        public HintEventHandler(EventRouter router,UIManager ui,Dictionary<string, StringTableItem> stringtable) : base(router)
        {
            this.ui = ui;
            this.data = stringtable;
        }

        public override void OnEvent(HintEventArgs args)
        {
            if(args == null){ return; }

            // The format key is "HintType" plus the enum name, for example "HintTypeGetMoney".
            // `{0}` receives the extra string and `{1}` receives `Value`.
            string hintStr = GetStringTable("HintType"+args.Type);
            string extraStr = GetStringByType(args.Type,args.StringName);
            string valueStr = args.Value;
            string stateStr = GetStringTable(args.StateName);
           
            // `StringName` is overwritten with the finished message before the args reach the UI.
            // If the format entry were "{0} +{1}", with extra "Gold" and value "50", the text
            // becomes the state text followed by "Gold +50".
            args.StringName =  stateStr + string.Format(hintStr,extraStr,valueStr);
            Logger.Log(args.StringName);

            UIHint hint = ui.Open<UIHint>();
            // If the hint window cannot be opened, the message is only logged.
            if(hint == null) { return; }
            hint.SetMessage(args);
         }

        /// <summary>
        /// For the listed types, `id` is used as-is. All other types treat it as a string-table
        /// key.
        /// </summary>
        private string GetStringByType(HintType type,string id)
        {
            switch(type)
            {
                case HintType.GetInventory:
                case HintType.GetMoney:
                case HintType.GetExploration:
                case HintType.LearnDrug:
                case HintType.LearnCook:
                case HintType.LearnForge:
                case HintType.LevelUp:
                case HintType.TeammmateJoin:
                case HintType.TeammmateLeave:
                case HintType.NicknameUnlocked:
                case HintType.Achievement:
                case HintType.AchievementStart:
                case HintType.FallAndHurt:
                case HintType.FoodBufferDisappeared:
                    return id;
                default:
                    return GetStringTable(id);
            }
        }

        /// <summary>
        /// A null or empty id, or a key missing from the table, yields an empty string.
        /// </summary>
        private string GetStringTable(string id)
        {
            if(id.IsNullOrEmpty())
            {
                return string.Empty;
            }
            
           if (data.TryGetValue(id, out var item))
           {
              return item?.StringValue;
           }

            return string.Empty;
        }
    }
}
