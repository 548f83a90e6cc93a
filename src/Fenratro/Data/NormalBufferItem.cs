using System.Collections.Generic;
using FileHelpers;
using Fenratro.Battle;
using Fenratro.Resource;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 食物等非戰鬥的定時效果
	/// </summary>
	public class NormalBufferItem : Item, IAfterItemParse, ILuaScript
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public string IconName { get; set; }

		public BufferOrder Order { get; set; }

		/// <summary>
		/// 數值為定值或百分比
		/// </summary>
		public ArithmeticType Arithmetic { get; set; }

		/// <summary>
		/// 每幾個時辰觸發一次
		/// </summary>
		public int TriggerTime { get; set; }

		/// <summary>
		/// 總共持續幾個時辰
		/// </summary>
		public int TotalTime { get; set; }

		[FieldConverter(typeof(CharacterPropertyDictionaryConverter))]
		public Dictionary<CharacterProperty, int> Property { get; set; }

		[FieldConverter(typeof(StringListConverter))]
		public List<string> LuaArgs { get; set; }

		[FieldHidden, JsonIgnore]
		public Sprite Icon { get; private set; }

		[FieldHidden, JsonIgnore]
		public string LuaCode { get; private set; }

		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			if (!string.IsNullOrEmpty(IconName))
				Icon = res.Load<Sprite>(string.Format(GameConfig.BufferIconPath, IconName));
			LuaCode = res.LoadString(GameConfig.NormalBuffScriptPath + Id + ".txt");
		}

		/// <summary>
		/// 觸發一次: 回復類數值 (HP、MP、中毒、內傷、外傷) 直接加到角色身上, 喜愛的食物加倍
		/// </summary>
		public void OnEvent(ICharacter character, BattleUnit unit, bool isFavorite)
		{
			if (Property == null)
				return;
			foreach (var pair in Property)
			{
				if (pair.Key != CharacterProperty.HP && pair.Key != CharacterProperty.MP
				    && pair.Key != CharacterProperty.Poisoned && pair.Key != CharacterProperty.Injured
				    && pair.Key != CharacterProperty.Wounded)
					continue;
				character.AddProperty(pair.Key, isFavorite ? pair.Value * 2 : pair.Value);
			}
		}
	}
}
