/*
 * Skill node data on top of IBaseData: experience, AP and mana costs, animation, type, target
 * selector, buffers, damage kind, formula, push, aggro and yin-yang.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    public interface ISkillNode : IBaseData
    {
        int NeedExp { get; }

        int ActionPointCost { get; }

        string AnimationName { get; }

        SkillNodeType Type { get; }

        UnitSelector Selector { get; }

        /// <summary>輔助武功之基礎攻擊</summary>
        int BasicAttack { get; }

        int ManaCost { get; }

        List<BufferItem> Buffer { get; }

        HurtType HurtType { get; }

        bool HasBuffer();
        
        /// <summary>
        /// 武學受影響單位
        /// </summary>
        Affected AffectedType { get; set; }

        /// <summary>
        /// AffectedType, AttackFormula and PushDistance are the settable members; the others are
        /// read-only.
        /// </summary>
        FormulaItem AttackFormula { get; set; }

        /// <summary>
        /// 擊退距離
        /// </summary>
        float PushDistance { get; set; }

        /// <summary>
        /// 仇恨值
        /// </summary>
        int AggroValue { get; }

        /// <summary>
        /// 仇恨對象
        /// </summary>
        AggroType AggroTarget { get; }

        /// <summary>
        /// YinAndYang is a float, while the cost and aggro values are ints.
        /// </summary>
        float YinAndYang { get; }
    }
}
