using UnityEngine;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 點擊物件時回呼
	/// </summary>
	public class EventTriggerListener : MonoBehaviour, IPointerClickHandler
	{
		public delegate void VoidDelegate(GameObject go, object param);

		public VoidDelegate onClick;

		public object parameter;

		public static EventTriggerListener Get(GameObject go)
		{
			EventTriggerListener listener = go.GetComponent<EventTriggerListener>();
			if (listener == null) listener = go.AddComponent<EventTriggerListener>();
			return listener;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			onClick?.Invoke(gameObject, parameter);
		}
	}
}
