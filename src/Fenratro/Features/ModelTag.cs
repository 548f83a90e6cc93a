namespace Fenratro.Features
{
	/// <summary>
	/// 模型名稱的前綴: al 動物, at 靜態物件
	/// </summary>
	public enum ModelTag
	{
		al,
		at
	}
}
