using System;
using Fenratro.GameInput;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 畫面中的輸入區塊, 滑鼠進入時通知畫面切換狀態
	/// </summary>
	public class UIBlock : UISelectableWidget, IPointerEnterHandler
	{
		private InputNavigation navigation;

		public event Action EnterBlock;

		public InputNavigation Navigation
		{
			get
			{
				if (navigation == null)
				{
					navigation = GetComponent<InputNavigation>();
					if (navigation == null) navigation = gameObject.AddComponent<InputNavigation>();
				}
				return navigation;
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			EnterBlock?.Invoke();
		}
	}
}
