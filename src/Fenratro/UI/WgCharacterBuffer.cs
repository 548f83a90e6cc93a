/*
 * Fills a property tip with the character's bonuses: data[0] is read as a
 * Dictionary<CharacterProperty, int>, each entry above zero becomes a cell with icon, localized
 * name and value, and DisableCell then hides the cells left over.
 */
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 當前角色的props加成展示
	/// </summary>
	public class WgCharacterBuffer : WgPropertyTip
	{
		[SerializeField]
		private List<Sprite> icons;

		public override void UpdtaeView(params object[] data)
		{
			base.UpdtaeView(data);
			var dict = data[0] as Dictionary<CharacterProperty, int>;
			int curIndex = 0;
			int index = 0;
			//给出所有加成比0多的东西
			foreach(var pair in dict)
			{
				if(pair.Value > 0)
				{
					// index counts every entry, including those at zero, so icons must hold one
					// sprite per dictionary entry in enumeration order; key 3 gives the name key
					// "CharacterProperty3".
					var icon = icons[index];
					var name = StringTable($"{nameof(CharacterProperty)}{(int)pair.Key}");
					var description = pair.Value.ToString();
					SetCell(icon, name, description);
					curIndex++;
				}
				index++;
			}
			//多余部分隐藏
			DisableCell();
		}
	}
}
