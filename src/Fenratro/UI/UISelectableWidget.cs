using Fenratro.GameInput;

namespace Fenratro.UI
{
	/// <summary>
	/// 有自己輸入選擇的元件
	/// </summary>
	public class UISelectableWidget : UIWidget
	{
		private UIInputSelectable inputSelectable;

		public UIInputSelectable InputSelectable
		{
			get
			{
				if (inputSelectable == null)
				{
					inputSelectable = GetComponent<UIInputSelectable>();
					if (inputSelectable == null) inputSelectable = gameObject.AddComponent<UIInputSelectable>();
				}
				return inputSelectable;
			}
		}
	}
}
