namespace Fenratro.Resource
{
	/// <summary>
	/// 執行協程的物件
	/// </summary>
	public interface ICoroutineRunner
	{
	}
}
