using System.Collections.Generic;
using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// 創角問答: 問題與其選項 (選項也是一列)
	/// </summary>
	public class CreatePlayerQuestionItem : Item
	{
		public int QuestionCollectionNo { get; set; }

		public string QuestionText { get; set; }

		/// <summary>
		/// 預設選項 (從 1 開始)
		/// </summary>
		public int DefaultSelection { get; set; }

		[FieldConverter(typeof(StringListConverter))]
		public List<string> Selections { get; set; }

		[FieldConverter(typeof(StringDictionaryConverter))]
		public Dictionary<string, int> Flag { get; set; }

		[FieldConverter(typeof(CharacterPropertyDictionaryConverter))]
		public Dictionary<CharacterProperty, int> Property { get; set; }
	}
}
