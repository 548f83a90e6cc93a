/*
 * Collects Lua battle handlers per BattleEventType and defines the argument objects they receive.
 * Callers register handlers through the indexer, which creates each list on first access. OnEvent
 * then runs every handler of one type in list order, passing all of them the same args array. The
 * item and simple-attack argument types pass a null skill to AttackEventArgs and set their own
 * fields afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Data;
using Fenratro.Utility;
using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    public class LuaBattleEvent
    {
        public List<LuaBattleEventHandler> this[BattleEventType index]
        {
            get
            {
                // Lists are created lazily, so reading the indexer for a type never yields null
                // and registering a handler needs no setup.
                if (eventTable[index] == null)
                {
                    eventTable[index] = new List<LuaBattleEventHandler>();
                }
                return eventTable[index];
            }
        }

        private EnumArray<BattleEventType, List<LuaBattleEventHandler>> eventTable = new EnumArray<BattleEventType, List<LuaBattleEventHandler>>();
        private static object[] luaArgs = new object[4];

        public void OnEvent(BattleEventType eventType, params object[] args)
        {
            if (eventTable[eventType] == null)
                return;

            // Count is reread on each pass, so a handler appended to this list during dispatch
            // also runs in this same call.
            for (int i = 0; i < eventTable[eventType].Count; i++)
            {
                try
                {
                    eventTable[eventType][i].Invoke(args);
                }
                catch (ScriptRuntimeException ex)
                {
                    // A Lua runtime error in one handler is logged with its Lua call stack, one
                    // frame per line, and the loop moves on to the next handler. Any other
                    // exception type leaves OnEvent.
                    string str = string.Empty;
                    for (int j = 0; j < ex.CallStack.Count; j++)
                    {
                        str += $"{ex.CallStack[j]}\r\n";
                    }
                    Logger.LogError(ex.DecoratedMessage);
                    Logger.LogError(str);
                }
            }
        }
    }

    public class BattleEventArgs : EventArgs
    {
        public BattleEventArgs() { }
    }


    [MoonSharpUserData]
    public class AttackEventArgs : BattleEventArgs
    {
        /// <summary>
        /// 進攻者
        /// </summary>
        public BattleUnit Attacker { get; set; }
        /// <summary>
        /// 被攻擊的位置
        /// </summary>
        public Vector3 Point { get; set; }
        /// <summary>
        /// 招式
        /// </summary>
        public ISkillNode Skill { get; set; }
        /// <summary>
        /// 招式消耗的行動點數
        /// </summary>
        public int ApCost { get; set; }
        /// <summary>
        /// 反擊
        /// </summary>
        public bool NeedCounterAttack { get; set; }

        public AttackEventArgs(BattleUnit attacker, Vector3 position,
            ISkillNode skill, bool needCounterAttack = false) : base()
        {
            this.Attacker = attacker;
            this.Point = position;
            this.Skill = skill;
            // An ActionPointCost of -1 means the skill spends all of the attacker's current AP, so
            // with AP 5 the cost becomes 5. With no skill ApCost stays 0, and attacker is read
            // only in the -1 case.
            if (skill != null)
                this.ApCost = skill.ActionPointCost == -1 ? attacker.AP : skill.ActionPointCost;
            this.NeedCounterAttack = needCounterAttack;
        }
    }

    [MoonSharpUserData]
    public class InventoryEventArgs : AttackEventArgs
    {
        /// <summary>
        /// 物品
        /// </summary>
        public InventoryEx ItemEx { get; set; }

        public InventoryEventArgs(BattleUnit user,
            Vector3 position, InventoryEx item) : base(user, Vector3.zero, null)
        {
            // The base call received Vector3.zero and no skill, so Point is set here and ApCost
            // stays 0.
            this.Attacker = user;
            this.Point = position;
            this.ItemEx = item;
        }
    }

    public class SimpleAttackEventArgs : AttackEventArgs
    {
        /// <summary>
        /// 目標
        /// </summary>
        public BattleUnit[] Target { get; set; }
        /// <summary>
        /// 數值變化
        /// </summary>
        public int Value { get; set; }

        public SimpleAttackEventArgs(BattleUnit attacker,
            BattleUnit[] target, int value) : base(attacker, Vector3.zero, null)
        {
            // Point stays Vector3.zero and Skill stays null; the affected units and the amount
            // travel in Target and Value.
            this.Value = value;
            this.Target = target;
        }
    }
}
