using FileHelpers;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	public partial class SkillNodeItem
	{
		/// <summary>
		/// 陰陽的顏色 (同 SkillTreeItem.YinYangColor)
		/// </summary>
		[FieldHidden, JsonIgnore]
		public Color YinYangColor => SkillTreeItem.GetYinYangColor(YinAndYang);
	}
}
