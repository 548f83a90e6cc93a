namespace Fenratro.Animation
{
	/// <summary>
	/// 可執行的事件
	/// </summary>
	public interface IExecutable
	{
	}
}
