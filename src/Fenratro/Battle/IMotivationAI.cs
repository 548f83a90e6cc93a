/*
 * Reports an AIStatus with no arguments, unlike IBattleAI.GetStatus.
 */
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Battle
{
    public interface IMotivationAI
    {
        AIStatus GetStatus();
    }
}
