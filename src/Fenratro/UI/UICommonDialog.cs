using System;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 確認/取消對話框
	/// </summary>
	public class UICommonDialog : UIForm
	{
		[SerializeField]
		private Text title;

		[SerializeField]
		private Text content;

		public WgButton buttonConfirm;

		public WgButton buttonCancel;

		private Action<bool> callback;

		protected override void Awake()
		{
			base.Awake();
			buttonConfirm?.Confrim.DownEvent.AddListener(() => Answer(true));
			buttonCancel?.Confrim.DownEvent.AddListener(() => Answer(false));
		}

		public void SetContent(string title, string content, Action<bool> callback, bool useCancel)
		{
			if (this.title != null)
			{
				this.title.text = title;
			}
			if (this.content != null)
			{
				this.content.text = content;
			}
			this.callback = callback;
			buttonCancel?.gameObject.SetActive(useCancel);
		}

		public override void Show()
		{
			base.Show();
			Game.Input.Push(this);
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Confrim:
					Answer(true);
					break;
				case Key.Cancel:
					Answer(false);
					break;
			}
		}

		private void Answer(bool confirm)
		{
			var cb = callback;
			callback = null;
			Close();
			cb?.Invoke(confirm);
		}

		public override void Close()
		{
			Game.Input.Pop(this);
			base.Close();
		}
	}
}
