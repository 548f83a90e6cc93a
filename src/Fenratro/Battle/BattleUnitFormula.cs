/*
 * Declares an empty battle-unit formula class with no members.
 */
using Fenratro.Data;


using UnityEngine;
using UnityEngine.UI;
using Ex = Fenratro.Utility.Extensions;

namespace Fenratro.Battle
{
    public class BattleUnitFormula
    {

    }
}
