/*
 * Base type for every NPC state. Binding the generic to NPCStateMachine gives subclasses typed
 * access to its members through fsm.
 */
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public abstract class NPCState : GameState<NPCStateMachine>
    {
    }
}
