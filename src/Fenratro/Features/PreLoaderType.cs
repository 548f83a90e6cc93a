namespace Fenratro.Features
{
	/// <summary>
	/// 預載物件的種類, 依此順序載入
	/// </summary>
	public enum PreLoaderType
	{
		Character,
		EventBox
	}
}
