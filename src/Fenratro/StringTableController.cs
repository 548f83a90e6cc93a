namespace Fenratro
{
	/// <summary>
	/// 介面用的字串表查詢
	/// </summary>
	public class StringTableController
	{
		public string this[string key] => GetValue(key);

		public string GetValue(string key)
		{
			return Game.Data.GetString(key);
		}
	}
}
