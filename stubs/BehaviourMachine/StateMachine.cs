// Stand-in for BehaviourMachine (state machine asset): machines and states as components on one GameObject, events moving along the states' transitions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BehaviourMachine
{
	[Serializable]
	public class FsmEvent
	{
		static int nextId = GlobalBlackboard.FINISHED + 1;

		public int id;
		public string name;

		internal FsmEvent(int id, string name)
		{
			this.id = id;
			this.name = name;
		}

		internal static FsmEvent Create(string name) { return new FsmEvent(nextId++, name); }
	}

	public static class GlobalBlackboard
	{
		public const int FINISHED = 1;

		internal static readonly FsmEvent finished = new FsmEvent(FINISHED, "FINISHED");
	}

	// The machine's own events, by name (a prefab fills them in Unity).
	[Serializable]
	public class InternalBlackboard
	{
		[SerializeField]
		List<FsmEvent> events = new List<FsmEvent>();

		public FsmEvent GetFsmEvent(string name) { return events.FirstOrDefault(e => e.name == name); }

		public FsmEvent AddFsmEvent()
		{
			var e = FsmEvent.Create(string.Empty);
			events.Add(e);
			return e;
		}

		public void RemoveFsmEvent(int id) { events.RemoveAll(e => e.id == id); }
	}

	[Serializable]
	public class StateTransition
	{
		public int eventID;
		public InternalStateBehaviour destination;
	}

	public abstract class InternalStateBehaviour : MonoBehaviour
	{
		ParentBehaviour owner;

		// an array, replaced on add and remove: a state may remove its transitions while walking them
		public StateTransition[] transitions = new StateTransition[0];

		// The machine holding this state: the other ParentBehaviour on this GameObject.
		public ParentBehaviour parent
		{
			get { return owner ? owner : owner = GetComponents<ParentBehaviour>().FirstOrDefault(p => p != this); }
			set { owner = value; }
		}

		public StateTransition AddTransition(int eventID)
		{
			var t = new StateTransition { eventID = eventID };
			transitions = transitions.Append(t).ToArray();
			return t;
		}

		public void RemoveTransition(StateTransition transition) { transitions = transitions.Where(t => t != transition).ToArray(); }

		// A state sends through its machine, and only while it is the machine's enabled state.
		public bool SendEvent(int eventID) { return parent && parent.enabledState == this && parent.SendEvent(eventID); }

		public bool SendEvent(string eventName) { return parent && parent.enabledState == this && parent.SendEvent(eventName); }
	}

	public abstract class ParentBehaviour : InternalStateBehaviour
	{
		[SerializeField]
		InternalBlackboard events;

		public InternalStateBehaviour startState;

		public InternalStateBehaviour enabledState { get; private set; }

		public InternalStateBehaviour lastEnabledState { get; private set; }

		public InternalBlackboard blackboard { get { return events ?? (events = new InternalBlackboard()); } }

		// Adds the transition source --eventName--> destination, registering the event by name (what a prefab holds in Unity).
		public StateTransition AddTransition(InternalStateBehaviour source, string eventName, InternalStateBehaviour destination)
		{
			var e = FindEvent(eventName);
			if (e == null)
			{
				e = blackboard.AddFsmEvent();
				e.name = eventName;
			}
			var t = source.AddTransition(e.id);
			t.destination = destination;
			return t;
		}

		public new bool SendEvent(int eventID)
		{
			var transition = enabledState?.transitions.FirstOrDefault(t => t.eventID == eventID);
			if (transition == null)
				return false;
			ChangeState(transition.destination);
			return true;
		}

		public new bool SendEvent(string eventName)
		{
			var e = FindEvent(eventName);
			return e != null && SendEvent(e.id);
		}

		FsmEvent FindEvent(string eventName)
		{
			return blackboard.GetFsmEvent(eventName) ?? (eventName == GlobalBlackboard.finished.name ? GlobalBlackboard.finished : null);
		}

		void ChangeState(InternalStateBehaviour next)
		{
			var previous = enabledState;
			if (previous)
			{
				enabledState = null;
				lastEnabledState = previous;
				previous.enabled = false;
				OnDisableState(previous);
			}
			enabledState = next;
			if (next)
			{
				OnEnableState(next);
				next.enabled = true;
			}
		}

		protected virtual void OnEnableState(InternalStateBehaviour childState) { }

		protected virtual void OnDisableState(InternalStateBehaviour childState) { }

		public virtual void OnEnable()
		{
			if (!enabledState && startState)
				ChangeState(startState);
		}

		public virtual void OnDisable()
		{
			if (enabledState)
				ChangeState(null);
		}

		public virtual void OnDestroy() { }
	}

	public class StateMachine : ParentBehaviour
	{
	}

	public abstract class StateBehaviour : InternalStateBehaviour
	{
		public StateMachine fsm { get { return parent as StateMachine; } }
	}
}
