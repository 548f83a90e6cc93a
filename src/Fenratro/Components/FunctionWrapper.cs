/*
 * An asset whose public single-argument method sets the player's forward maximum speed on
 * Game.PlayerFSM; such methods can be selected as targets of UnityEvents in the inspector.
 */
using UnityEngine;

namespace Fenratro.Components
{
    [CreateAssetMenu(menuName = "Fenratro/GameFunction", fileName = "GameFunction.asset")]
    public class FunctionWrapper : ScriptableObject
    {
        public void ChangePlayerWalkSpeed(float speed)
        {
            Game.PlayerFSM.forward1stSpeedMax = speed;
        }
    }
}
