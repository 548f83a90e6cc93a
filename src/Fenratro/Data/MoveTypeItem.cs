using System.Collections.Generic;
using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// NPC 行走策略: 方式與路徑點
	/// </summary>
	public class MoveTypeItem : Item
	{
		public MoveType MoveType { get; set; }

		/// <summary>
		/// 到點後停留秒數
		/// </summary>
		public float StandTime { get; set; }

		/// <summary>
		/// 隨機亂走的半徑
		/// </summary>
		public float Range { get; set; }

		[FieldConverter(typeof(Vector3ListConverter))]
		public List<Vector3> Points { get; set; }
	}
}
