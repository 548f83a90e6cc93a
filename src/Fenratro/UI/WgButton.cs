using System;
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 按鈕: 確認/取消鍵與滑鼠點擊, 選取與拖曳事件
	/// </summary>
	public class WgButton : UIWidget, IKeyDownHandler, IKeyUpHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
		ISelectHandler, IDeselectHandler, IBeginDragHandler, IDragHandler
	{
		[Serializable]
		public class KeyEvent
		{
			public UnityEvent DownEvent = new UnityEvent();
			public UnityEvent UpEvent = new UnityEvent();
		}

		[SerializeField]
		private bool interactable = true;

		public KeyEvent Confrim = new KeyEvent();
		public KeyEvent Cancel = new KeyEvent();
		public UnityEvent SelectEvent = new UnityEvent();
		public UnityEvent DeselectEvent = new UnityEvent();
		public UnityEvent BeginDragEvent = new UnityEvent();
		public UnityEvent DragEvent = new UnityEvent();

		public SoundEffect ConfrimSoundEffect { get; set; }

		/// <summary>
		/// 保持按下(分頁選定)
		/// </summary>
		public bool HoldDown { get; set; }

		public bool Interactable
		{
			get { return interactable; }
			set { interactable = value; }
		}

		public void Select()
		{
			EventSystem.current?.SetSelectedGameObject(gameObject);
		}

		public virtual void OnKeyDown(KeyEventData eventData)
		{
			if (!Interactable)
			{
				return;
			}
			switch (eventData.Key)
			{
				case Key.Confrim:
				case Key.MouseLeft:
					ConfrimSoundEffect?.PlayOnce();
					Confrim.DownEvent.Invoke();
					break;
				case Key.Cancel:
				case Key.MouseRight:
					Cancel.DownEvent.Invoke();
					break;
			}
		}

		public virtual void OnKeyUp(KeyEventData eventData)
		{
			if (!Interactable)
			{
				return;
			}
			switch (eventData.Key)
			{
				case Key.Confrim:
				case Key.MouseLeft:
					Confrim.UpEvent.Invoke();
					break;
				case Key.Cancel:
				case Key.MouseRight:
					Cancel.UpEvent.Invoke();
					break;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			OnKeyDown(GetKeyEventData(eventData));
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			OnKeyUp(GetKeyEventData(eventData));
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (Interactable)
			{
				Select();
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			SelectEvent.Invoke();
		}

		public void OnDeselect(BaseEventData eventData)
		{
			DeselectEvent.Invoke();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			BeginDragEvent.Invoke();
		}

		public void OnDrag(PointerEventData eventData)
		{
			DragEvent.Invoke();
		}

		/// <summary>
		/// 共用的highlight圖移到按鈕上
		/// </summary>
		public void DoSharedImagePosition(Image image, float duration = 0f)
		{
			if (image == null)
			{
				return;
			}
			image.gameObject.SetActive(true);
			if (duration <= 0f)
			{
				image.transform.position = transform.position;
				return;
			}
			image.transform.DOMove(transform.position, duration);
		}

		/// <summary>
		/// 共用的highlight圖移到按鈕上並與按鈕同大小
		/// </summary>
		public void DoSharedImageTransition(Image image, float duration = 0f)
		{
			if (image == null)
			{
				return;
			}
			DoSharedImagePosition(image, duration);
			if (transform is RectTransform rect)
			{
				image.rectTransform.sizeDelta = rect.sizeDelta;
			}
		}

		private KeyEventData GetKeyEventData(PointerEventData eventData)
		{
			var key = eventData.button == PointerEventData.InputButton.Right ? Key.MouseRight : Key.MouseLeft;
			return new KeyEventData(EventSystem.current) { Key = key };
		}
	}
}
