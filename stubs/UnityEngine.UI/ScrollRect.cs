// Stand-in for Unity (UnityEngine.UI): ScrollRect keeping its content, scroll position and velocity.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IScrollHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField]
		RectTransform m_Content;

		[SerializeField]
		RectTransform m_Viewport;

		[SerializeField]
		Scrollbar m_HorizontalScrollbar;

		[SerializeField]
		Scrollbar m_VerticalScrollbar;

		[SerializeField]
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_NormalizedPosition;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public RectTransform viewport
		{
			get { return m_Viewport; }
			set { m_Viewport = value; }
		}

		public Scrollbar horizontalScrollbar
		{
			get { return m_HorizontalScrollbar; }
			set { m_HorizontalScrollbar = value; }
		}

		public Scrollbar verticalScrollbar
		{
			get { return m_VerticalScrollbar; }
			set { m_VerticalScrollbar = value; }
		}

		public ScrollRectEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		// The scroll position is kept as set (0..1 on each axis) and shown on the scrollbars.
		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set
			{
				if (m_NormalizedPosition == value)
					return;
				m_NormalizedPosition = value;
				if (m_HorizontalScrollbar != null)
					m_HorizontalScrollbar.value = value.x;
				if (m_VerticalScrollbar != null)
					m_VerticalScrollbar.value = value.y;
				m_OnValueChanged.Invoke(value);
			}
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
		}

		public virtual void OnScroll(PointerEventData data)
		{
		}
	}
}
