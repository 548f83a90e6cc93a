/*
 * Events can carry data because the machine stores an EventArgs before forwarding an event id or
 * name to the base SendEvent. GameState<T> writes the same field on its owning machine, so
 * whichever state the event leads to can read fsm.eventArgs. Initialize gives every StateBehaviour
 * component on the machine's object its dependencies from the kernel, so the kernel must be set
 * before Initialize runs.
 */
using BehaviourMachine;
using Ninject;
using Ninject.Syntax;
using System;

namespace Fenratro.FSM
{
  public abstract class GameStateMachine : StateMachine, IInitializable
  {
    [Inject]
    public IKernel kernel
    {
      protected get;
      set;
    }

    internal EventArgs eventArgs { get; set; }

    public virtual void Initialize()
    {
      StateBehaviour[] components = GetComponents<StateBehaviour>();
      for (int i = 0; i < components.Length; i++)
      {
        kernel.Inject(components[i]);
      }
    }

    public bool SendEvent(int eventId, EventArgs e)
    {
      eventArgs = e;
      return SendEvent(eventId);
    }

    public bool SendEvent(string eventName, EventArgs e)
    {
      eventArgs = e;
      return SendEvent(eventName);
    }
  }

  public abstract class GameState<T> : StateBehaviour where T : GameStateMachine
  {
    /// <summary>
    /// The cast gives null when the owning machine is not a T, and the SendEvent overloads below
    /// then throw when they write eventArgs.
    /// </summary>
    internal T fsm { get { return base.fsm as T; } }

    public bool SendEvent(int eventId, EventArgs e)
    {
      fsm.eventArgs = e;
      return SendEvent(eventId);
    }

    public bool SendEvent(string eventName, EventArgs e)
    {
      fsm.eventArgs = e;
      return SendEvent(eventName);
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
  }
}
