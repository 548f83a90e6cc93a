/*
 * Contract for a unit taking part in battle, extending IGameComponent: it exposes position,
 * facing, radius, party, AI, skills, and current and maximum AP, MP and HP, plus helpers that
 * compare it with another unit.
 */
using Artemis;
using Fenratro.Data;
using Fenratro.Features;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public interface IBattleComponent : IGameComponent
    {
        /// <summary>
        /// The indexer both reads and writes one int per BattleProperty.
        /// </summary>
        int this[BattleProperty index] { get; set; }

        Vector3 Position { get; }

        Vector3 Forward { get; }

        Entity Owner { get; }

        float Radius { get; }

        List<SkillNodeItem> Skills { get; }

        Party UnitParty { get; }

        IBattleAI AI { get; }

        Character Character { get; }

        int AP { get; }

        int MaxAP { get; }

        int MP { get; }

        int MaxMP { get; }

        int HP { get; }

        int MaxHP { get; }

        float PercentageHP { get; }

        float PercentageAP { get; }

        float PercentageMP { get; }

        float MoveRangePerAP { get; }

        float MaxMoveRange { get; }

        int SkillRangeAdd { get; }

        bool WeaponCheck(HurtType type);

        bool IsEnemy(IBattleComponent other);

        float Distance(IBattleComponent other);
    }
}
