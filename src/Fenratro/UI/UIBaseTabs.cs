using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 有分頁的畫面: 每個分頁開啟一個畫面, 輸入轉給目前分頁的畫面
	/// </summary>
	public class UIBaseTabs : UIForm
	{
		[SerializeField]
		protected UITabs tabs;

		protected UIBaseTabController controller;

		private int currentIndex;

		protected override void Awake()
		{
			base.Awake();
			if (tabs != null)
			{
				tabs.ConfrimDownEvent += OnTabChanged;
			}
		}

		public override void Show()
		{
			base.Show();
			Game.Input.Push(this);
		}

		public void OpenUIForm(int index)
		{
			if (index < 0)
			{
				return;
			}
			if (tabs != null && tabs.Tabs.Count > 0)
			{
				tabs.ConfrimDown(index);
			}
			else
			{
				OnTabChanged(index);
			}
		}

		private void OnTabChanged(int index)
		{
			currentIndex = index;
			controller.OnTabChanged(index);
		}

		public override void Close()
		{
			Game.Input.Pop(this);
			controller?.FormClose();
			base.Close();
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Cancel:
					Close();
					return;
				case Key.LB:
					OpenUIForm(currentIndex - 1);
					return;
				case Key.RB:
					OpenUIForm(currentIndex + 1);
					return;
			}
			controller.FormOnKeyDown(e);
		}

		public override void OnKeyHeld(InputEventArgs e)
		{
			controller.FormOnKeyHeld(e);
		}

		public override void OnKeyUp(InputEventArgs e)
		{
			controller.FormOnKeyUp(e);
		}

		public override void OnMove(Vector2 diretion)
		{
			controller.FormOnMove(diretion);
		}

		public override void OnRightStickMove(Vector2 direction)
		{
			controller.FormOnRightStickMove(direction);
		}
	}
}
