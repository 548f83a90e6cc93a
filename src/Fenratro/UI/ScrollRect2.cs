using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 可覆寫捲動行為的ScrollRect
	/// </summary>
	public class ScrollRect2 : ScrollRect
	{
	}
}
