using System.Collections.Generic;
using Fenratro.Controller;
using Fenratro.GameInput;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 疊在畫面上的一層, 放入元件後接管輸入直到關閉
	/// </summary>
	public class UIOverlay : UIForm
	{
		public T CreateWidget<T>(T prefab) where T : Component
		{
			if (prefab == null)
			{
				var go = new GameObject(typeof(T).Name);
				go.transform.SetParent(transform, false);
				return go.AddComponent<T>();
			}
			return Instantiate(prefab, transform);
		}

		/// <summary>
		/// 複製按鈕到這一層並接管輸入
		/// </summary>
		public void CreateWidgetByButtons(WgButton[] buttons)
		{
			var block = CreateWidget<UIBlock>(null);
			foreach (var button in buttons)
			{
				block.InputSelectable.SetInputButton(Instantiate(button, block.transform));
			}
			Init(new List<UIInputSelectable> { block.InputSelectable });
		}

		public void Init(List<UIInputSelectable> inputSelectables)
		{
			for (int i = 0; i < inputSelectables.Count; i++)
			{
				SetInput(i, inputSelectables[i]);
			}
			EnterState(0);
			Game.Input.Push(this);
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			if (e.Key == Key.Cancel)
			{
				Close();
				return;
			}
			base.OnKeyDown(e);
		}

		public override void Close()
		{
			Game.Input.Pop(this);
			base.Close();
		}
	}
}
