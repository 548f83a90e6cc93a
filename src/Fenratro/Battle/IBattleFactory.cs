/*
 * Builds BattleCreateInfo records, either as a sequence from a BattleConfig and culling components
 * or as a single record for one Artemis Entity.
 */
using Artemis;
using Fenratro.Features;
using System.Collections.Generic;

namespace Fenratro.Battle
{
    public interface IBattleFactory
    {
        /// <summary>產生敵方戰鬥資訊</summary>
        IEnumerable<BattleCreateInfo> GenerateBattleCreateInfo(BattleConfig config, IEnumerable<CullingComponent> culling);

        /// <summary>產生對應實體的戰鬥資訊</summary>
        BattleCreateInfo GenerateBattleCreateInfo(Entity entity);
    }
}
