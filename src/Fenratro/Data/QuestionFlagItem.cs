namespace Fenratro.Data
{
	/// <summary>
	/// 創角問答結果對應的旗標
	/// </summary>
	public class QuestionFlagItem : Item
	{
		public QuestionFlagType FlagType { get; set; }

		public string FlagId { get; set; }
	}
}
