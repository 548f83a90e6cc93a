// Working replacement for Artemis (Artemis.Blackboard, as extended by this game): named entries and the triggers watching them.
using System;
using System.Collections.Generic;

namespace Artemis.Blackboard
{
	public enum TriggerStateType
	{
		Fire,
		OnConditionEnterOnce,
		OnConditionEnter,
		Stopped
	}

	public class BlackBoard
	{
		private readonly Dictionary<string, object> entries = new Dictionary<string, object>();
		private readonly Dictionary<string, List<Trigger>> triggers = new Dictionary<string, List<Trigger>>();

		public Dictionary<string, object> EntryList() => entries;

		public Dictionary<string, List<Trigger>> TriggerList() => triggers;

		// the live list of triggers watching the entry, null when none was ever added
		public List<Trigger> TriggerList(string name) => triggers.TryGetValue(name, out var list) ? list : null;

		public object GetEntry(string name) => entries.TryGetValue(name, out var value) ? value : null;

		public T GetEntry<T>(string name) => entries.TryGetValue(name, out var value) && value != null ? (T)value : default(T);

		public void SetEntry<T>(string name, T value)
		{
			entries[name] = value;
			Notify(name);
		}

		public void RemoveEntry(string name)
		{
			if (entries.Remove(name))
			{
				Notify(name);
			}
		}

		public void AddTrigger(Trigger trigger)
		{
			trigger.BlackBoard = this;
			foreach (var name in trigger.WorldPropertiesMonitored)
			{
				if (!triggers.TryGetValue(name, out var list))
				{
					triggers[name] = list = new List<Trigger>();
				}
				list.Add(trigger);
			}
		}

		private void Notify(string name)
		{
			if (triggers.TryGetValue(name, out var list))
			{
				foreach (var trigger in list.ToArray())
				{
					trigger.OnEntryChanged();
				}
			}
		}
	}

	public abstract class Trigger
	{
		private bool entered;

		public string[] WorldPropertiesMonitored { get; }

		public BlackBoard BlackBoard { get; internal set; }

		protected Trigger(params string[] names)
		{
			WorldPropertiesMonitored = names;
		}

		public void RemoveThisTrigger()
		{
			foreach (var name in WorldPropertiesMonitored)
			{
				BlackBoard?.TriggerList(name)?.Remove(this);
			}
			BlackBoard = null;
		}

		// a watched entry changed: Fire, then (while still on the board) OnConditionEnterOnce the first time the condition holds, OnConditionEnter after
		internal void OnEntryChanged()
		{
			Fire(TriggerStateType.Fire);
			if (BlackBoard != null && Fire(entered ? TriggerStateType.OnConditionEnter : TriggerStateType.OnConditionEnterOnce))
			{
				entered = true;
			}
		}

		protected abstract bool Fire(TriggerStateType state);
	}

	public class TriggerMultiCondition : Trigger
	{
		private readonly Func<BlackBoard, TriggerStateType, bool> condition;
		private readonly Action<TriggerStateType> onFire;

		public TriggerMultiCondition(Func<BlackBoard, TriggerStateType, bool> condition, Action<TriggerStateType> onFire, params string[] names) : base(names)
		{
			this.condition = condition;
			this.onFire = onFire;
		}

		protected override bool Fire(TriggerStateType state)
		{
			if (!condition(BlackBoard, state))
			{
				return false;
			}
			onFire?.Invoke(state);
			return true;
		}
	}
}
