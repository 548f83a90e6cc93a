using System;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 地圖圖示種類對應的圖
	/// </summary>
	[Serializable]
	public class MappingIconSprite
	{
		public QuestMapIconType type;
		public Sprite sprite;
	}
}
