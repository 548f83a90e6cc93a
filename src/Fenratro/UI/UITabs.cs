using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 分頁列: 子物件中的按鈕為分頁
	/// </summary>
	public class UITabs : UIBlock
	{
		public List<WgButton> Tabs { get; private set; } = new List<WgButton>();

		public Action<int> ConfrimDownEvent;

		public Action<int> CancelDownEvent;

		public UITabs()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			InitTabs();
		}

		protected virtual void InitTabs()
		{
			InitTabs<WgButton>();
		}

		protected void InitTabs<T>() where T : WgButton
		{
			Tabs = GetComponentsInChildren<T>(true).Cast<WgButton>().ToList();
			for (int i = 0; i < Tabs.Count; i++)
			{
				var index = i;
				var tab = Tabs[i];
				InputSelectable.SetInputButton(tab);
				tab.Confrim.DownEvent.AddListener(() => OnConfrimDown(tab, index));
				tab.Cancel.DownEvent.AddListener(() => CancelDownEvent?.Invoke(index));
			}
		}

		public void ConfrimDown(int index)
		{
			if (index < 0 || index >= Tabs.Count)
			{
				return;
			}
			InputSelectable.SetCurrent(Tabs[index].gameObject);
			OnConfrimDown(Tabs[index], index);
		}

		protected void OnConfrimDown(WgButton tab, int index)
		{
			if (!tab.Interactable)
			{
				return;
			}
			for (int i = 0; i < Tabs.Count; i++)
			{
				Tabs[i].HoldDown = i == index;
			}
			ConfrimDownEvent?.Invoke(index);
		}

		public void SetTabEnable(int index, bool enabled)
		{
			Tabs[index].Interactable = enabled;
		}

		/// <summary>
		/// 分頁上顯示新提示
		/// </summary>
		public void ShowNewHintOnTab(int index)
		{
			if (index < 0 || index >= Tabs.Count)
			{
				return;
			}
			Tabs[index].transform.Find("NewHint")?.gameObject.SetActive(true);
		}
	}
}
