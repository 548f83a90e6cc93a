// Stand-in for Unity (UnityEngine.EventSystems): the event system, its event data and handler interfaces.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }

		public bool alreadySelecting { get; private set; }

		protected override void OnEnable()
		{
			current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (alreadySelecting || selected == currentSelectedGameObject)
				return;
			alreadySelecting = true;
			var data = new BaseEventData(this);
			ExecuteEvents.Execute<IDeselectHandler>(currentSelectedGameObject, data, (h, d) => h.OnDeselect(d));
			currentSelectedGameObject = selected;
			ExecuteEvents.Execute<ISelectHandler>(selected, data, (h, d) => h.OnSelect(d));
			alreadySelecting = false;
		}

		// No pointer device here: the pointer is never over a UI object.
		public bool IsPointerOverGameObject()
		{
			return false;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}

		// Nothing here marks event data as used, so there is nothing to clear.
		public virtual void Reset()
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 scrollDelta { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		// Calls the function on every active component of the target that handles T; true if one did.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
				return false;
			var handlers = new List<T>();
			foreach (var component in target.GetComponents<Component>())
			{
				var behaviour = component as Behaviour;
				if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
					handlers.Add((T)(object)component);
			}
			foreach (var handler in handlers)
				functor(handler, eventData);
			return handlers.Count > 0;
		}
	}

	public enum EventTriggerType
	{
		PointerUp = 3,
		Drag = 5
	}

	public class EventTrigger : MonoBehaviour, IPointerUpHandler, IDragHandler
	{
		[System.Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[System.Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerUp;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField]
		List<Entry> m_Delegates = new List<Entry>();

		public List<Entry> triggers
		{
			get { return m_Delegates; }
			set { m_Delegates = value; }
		}

		void Fire(EventTriggerType id, BaseEventData eventData)
		{
			foreach (var entry in triggers.ToArray())
			{
				if (entry.eventID == id && entry.callback != null)
					entry.callback.Invoke(eventData);
			}
		}

		public virtual void OnPointerUp(PointerEventData eventData) { Fire(EventTriggerType.PointerUp, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Fire(EventTriggerType.Drag, eventData); }
	}
}
