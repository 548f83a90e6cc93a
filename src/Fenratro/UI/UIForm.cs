using System;
using System.Collections.Generic;
using Fenratro.Controller;
using Fenratro.GameInput;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 畫面基底: 由UIManager開啟, 輸入依狀態送到該狀態的UIInputSelectable
	/// </summary>
	public abstract class UIForm : MonoBehaviour, IControllable
	{
		protected enum State
		{
			UIInput,
			Transfer
		}

		private readonly Dictionary<int, UIInputSelectable> inputs = new Dictionary<int, UIInputSelectable>();

		protected UIInputSelectable blockInputSelectable;

		/// <summary>
		/// 目前狀態的輸入區塊
		/// </summary>
		protected UIInputSelectable current => blockInputSelectable;

		public int NowState { get; private set; }

		public Action OnClose;

		protected virtual void Awake()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public bool IsDestroyed()
		{
			return this == null;
		}

		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}

		public virtual void Close()
		{
			OnClose?.Invoke();
			OnClose = null;
			Destroy(gameObject);
		}

		protected void SetInput(int state, UIInputSelectable inputSelectable)
		{
			inputs[state] = inputSelectable;
		}

		protected void SetInput(Enum state, UIInputSelectable inputSelectable)
		{
			SetInput(Convert.ToInt32(state), inputSelectable);
		}

		protected void SetInputSelectable(int state, UIInputSelectable inputSelectable)
		{
			SetInput(state, inputSelectable);
		}

		protected void EnterState(int state)
		{
			NowState = state;
			OnStateEnter(state);
		}

		protected void EnterState(Enum state)
		{
			EnterState(Convert.ToInt32(state));
		}

		/// <summary>
		/// 進入狀態的輸入區塊
		/// </summary>
		protected void OnStateEnter(int state)
		{
			inputs.TryGetValue(state, out blockInputSelectable);
			blockInputSelectable?.EnterState();
		}

		public virtual void OnKeyDown(InputEventArgs e)
		{
			blockInputSelectable?.OnKeyDown(e.Key);
		}

		public virtual void OnKeyHeld(InputEventArgs e)
		{
			blockInputSelectable?.OnKeyHeld(e.Key);
		}

		public virtual void OnKeyUp(InputEventArgs e)
		{
			blockInputSelectable?.OnKeyUp(e.Key);
		}

		public virtual void OnMove(Vector2 diretion)
		{
			blockInputSelectable?.OnLeftStickMove(diretion);
		}

		public virtual void OnRightStickMove(Vector2 direction)
		{
			blockInputSelectable?.OnRightStickMove(direction);
		}

		public virtual void OnMouseControl(bool isControl)
		{
		}
	}
}
