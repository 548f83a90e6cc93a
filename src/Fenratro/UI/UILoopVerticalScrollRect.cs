namespace Fenratro.UI
{
	/// <summary>
	/// 直向格子列表
	/// </summary>
	public class UILoopVerticalScrollRect : UILoopScrollRect
	{
	}
}
