namespace Fenratro.Controller
{
	/// <summary>
	/// 輸入設備
	/// </summary>
	public interface IInputHandler
	{
	}
}
