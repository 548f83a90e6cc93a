/*
 * Offers one operation: moving a BattleUnit into another Party.
 */
using UnityEngine;

namespace Fenratro.Battle
{
    public interface ILuaBattleController
    {
        /// <summary>
        /// 變換所屬陣營
        /// </summary>
        void ChangeParty(BattleUnit unit, Party party);
    }
}
