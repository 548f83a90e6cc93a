using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 畫面上的元件基底
	/// </summary>
	public class UIWidget : UIBehaviour
	{
		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
