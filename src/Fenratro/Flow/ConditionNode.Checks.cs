/*
 * Abstract condition bases that compare an integer against a configured value using the
 * GreaterThen, Equal, LessThen and NotEqual operators. Subclasses supply the number through
 * GetCount, GetFlag or the character-data helpers, and int.MinValue from GetCount or GetFlag means
 * no value, which makes the condition false. Any operator outside the four listed yields false,
 * and outside play mode the checks return false.
 */
using Newtonsoft.Json;

using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using Fenratro.Data.Converter;
using Fenratro.Features;

using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Flow.Battle;

namespace Fenratro.Flow
{
    public abstract class CheckCountConditionBase : ConditionNode
    {
    }

    /// <summary>
    /// 數量比較
    /// 用於檢查、NPC數量、物品數量
    /// </summary>
    public abstract class CheckCountCondition : ConditionNode
    {
        [InputField("比較方式 GreaterThen = 大於, Equal = 等於, LessThen = 小於, NotEqual = 不等於")]
        public Operator op;

        [InputField("值")]
        public int value;


        /// <summary>
        /// Subclasses return the counted amount, or int.MinValue to signal that counting failed.
        /// </summary>
        protected abstract int GetCount();

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;

            var count = GetCount();
            // int.MinValue is reserved as the failure sentinel, so it is never compared against
            // value.
            if (count == int.MinValue)
                return false;

            switch (op)
            {
                case Operator.GreaterThen:
                    return count > value;
                case Operator.Equal:
                    return count == value;
                case Operator.LessThen:
                    return count < value;
                case Operator.NotEqual:
                    return count != value;
                default:
                    return false;
            }
        }
    }

    public abstract class CheckFlagActionBase : ConditionNode
    {
        [InputField("旗標名稱")]
        public string flagName = string.Empty;

        [InputField("比較方式 GreaterThen = 大於, Equal = 等於, LessThen = 小於, NotEqual = 不等於")]
        public Operator op;

        /// <summary>
        /// Compares a on the left against b, e.g. GreaterThen with 5 and 3 gives true.
        /// </summary>
        protected bool Compare(int a, int b)
        {
            switch (op)
            {
                case Operator.GreaterThen:
                    return a > b;
                case Operator.Equal:
                    return a == b;
                case Operator.LessThen:
                    return a < b;
                case Operator.NotEqual:
                    return a != b;
                default:
                    return false;
            }
        }
    }

    public abstract class AbsCheckFlagAction : CheckFlagActionBase
    {
        [InputField("值")]
        public int value;

        /// <summary>
        /// Returns the flag's current value, or int.MinValue when it cannot be read.
        /// </summary>
        protected abstract int GetFlag();

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;

            var flagValue = GetFlag();
            if (flagValue == int.MinValue)
                return false;

            return Compare(flagValue, value);
        }
    }

    public abstract class CheckPropertyAction : ConditionNode
    {
        [InputField("NPC 屬性", true)]
        public CharacterProperty prop;

        [InputField("比較", true)]
        public Operator op;

        [InputField("數值", true)]
        public int value = 0;

        /// <summary>
        /// Empty ids give null; the player tag is matched case-insensitively and resolved through
        /// the player entity rather than by id.
        /// </summary>
        protected virtual CharacterData GetCharacterData(string npcId)
        {

            if (npcId.IsNullOrEmpty())
                return null;
            if (npcId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
                return Game.EntityManager.GetPlayerEntity().GetComponent<CharacterData>();
            return Game.EntityManager.GetComponent<CharacterData>(npcId);
        }

        protected virtual List<CharacterData> GetCharacterData(ITeammate teammate)
        {
            // An empty team gives null rather than an empty list.
            if (teammate.GetCount() <= 0)
                return null;

            return teammate.GetAllData<CharacterData>().ToList();
        }

        /// <summary>
        /// Compares the current property value against value with the chosen operator.
        /// </summary>
        protected virtual bool GetResult(int curent)
        {
            switch (op)
            {
                case Operator.GreaterThen:
                    return curent > value;
                case Operator.Equal:
                    return curent == value;
                case Operator.LessThen:
                    return curent < value;
                case Operator.NotEqual:
                    return curent != value;
                default:
                    return false;
            }
        }
    }
}
