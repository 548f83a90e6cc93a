using FileHelpers;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	public partial class SkillTreeItem
	{
		/// <summary>
		/// 陰陽的顏色: 陽 (正) 偏紅, 陰 (負) 偏藍, 0 為白
		/// </summary>
		[FieldHidden, JsonIgnore]
		public Color YinYangColor => GetYinYangColor(YinAndYang);

		/// <summary>
		/// 作為目前內功時, 起始武功給予的屬性
		/// </summary>
		public void GetNeigongPassiveProperties(LearnedSkillTree tree, ref EnumDictionary<CharacterProperty, int> dict)
		{
			var first = FirstSkill;
			if (first?.PropertyAddValue == null || tree == null || !tree.HasSkill(Id))
				return;
			foreach (var pair in first.PropertyAddValue)
				dict[pair.Key] += pair.Value;
		}

		internal static Color GetYinYangColor(float value)
		{
			float t = Mathf.Clamp01(Mathf.Abs(value) / 100f);
			return Color.Lerp(Color.white, value >= 0 ? Color.red : Color.blue, t);
		}
	}
}
