namespace Fenratro.UI
{
	/// <summary>
	/// 有新提示的畫面, 離開時清除提示
	/// </summary>
	public interface INewHintView
	{
	}
}
