/*
 * Tracks a level and the experience within it. The cost of level L is expPow2·L² + expPow1·L +
 * expPow0, and AddExp carries surplus into higher levels and borrows a deficit from lower ones.
 */
using System;

using UnityEngine;

namespace Fenratro.Data
{
    public abstract class Upgradeable : IUpgradable
    {
        /// <summary>
        /// 取得當前經驗值
        /// </summary>
        public int Exp { get; set; }
        public int MaxLevel { get; protected set; } = 100;
        /// <summary>
        /// 取得當前等級上升所需的經驗
        /// </summary>
        public int MaxExp => GetMaxExpByLevel(_level);
        protected int _level = 1;

        /// <summary>
        /// 目前等級
        /// </summary>
        public int Level
        {
            get => _level;
            // Clamped to 1..MaxLevel. The six-argument constructor writes _level directly and
            // skips this clamp.
            set => _level = Mathf.Clamp(value, 1, MaxLevel);
        }

        /// <summary>
        /// 經驗倍率
        /// formula: Pow2 * x^2 + Pow1 * x + Pow0
        /// </summary>
        public virtual int expPow2 { get; protected set; } = 1;
        public virtual int expPow1 { get; protected set; } = 5;
        public virtual int expPow0 { get; protected set; } = 50;

        public Upgradeable() { }

        public Upgradeable(int currentlevel, int currentExp, int maxlevel, int pow2, int pow1, int pow0)
        {
            Exp = currentExp;
            _level = currentlevel;
            MaxLevel = maxlevel;
            expPow1 = pow1;
            expPow2 = pow2;
            expPow0 = pow0;
        }

        ///<summary>取得特定等級所需經驗值</summary>
        public virtual int GetMaxExpByLevel(int level)
        {
            var exp = 0;
            // Levels outside 1..MaxLevel cost 0. With the defaults 1, 5 and 50, level 2 costs 4 +
            // 10 + 50 = 64.
            if (level > 0 && level <= MaxLevel) {
                exp = (int)(expPow2 * Math.Pow(level, 2) + expPow1 * level + expPow0);
            }
            return exp;
        }

        public void AddExp(int count)
        {
            int exp = Exp + count;
            if (exp < MaxExp && exp >= 0) {
                Exp = exp;
            } else if (exp >= MaxExp) {
                // With the defaults: at level 1 (cost 56) with Exp 50, AddExp(70) gives 120.
                // Taking away 56 leaves 64 at level 2 (cost 64), and taking away 64 leaves 0 at
                // level 3.
                while (exp >= MaxExp) {
                    exp -= MaxExp;
                    Level += 1;
                }
                Exp = exp;
            } else if (exp < 0) {
                // A deficit lowers the level and borrows that level's full cost: at level 2 with
                // Exp 10, AddExp(-20) ends at level 1 with 56 - 10 = 46. At level 1 the deficit is
                // floored to 0.
                while (exp < 0) {
                    if (Level > 1) {
                        Level -= 1;
                        exp = MaxExp + exp;
                    } else {
                        Level = 1;
                        exp = 0;
                    }
                }
                Exp = exp;
            }
        }

        public void SetLevel(int level)
        {
            // Goes through the clamping setter and drops any progress within the level.
            Level = level;
            Exp = 0;
        }
    }
}
