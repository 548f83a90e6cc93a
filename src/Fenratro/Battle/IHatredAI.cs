/*
 * Keeps a float hatred value per unit, with flat or percentage int additions and clearing, each
 * for one unit or without one.
 */
using System.Collections.Generic;

namespace Fenratro.Battle
{
    public interface IHatredAI
    {
        IDictionary<IBattleComponent, float> Hatred { get; }
    
        void AddHatred(int value);

        void AddHatred(IBattleComponent unit, int value);

        void AddHatredPercentage(int percentage);

        void AddHatredPercentage(IBattleComponent unit, int percentage);

        void ClearHatred();

        void ClearHatred(IBattleComponent unit);
    }
}
