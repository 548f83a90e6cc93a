using FileHelpers;
using Fenratro.Flow;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 場景中的事件方塊 (觸發區、可點擊物件)
	/// </summary>
	public class EventCubeItem : Item
	{
		public string Name { get; set; }

		public EventCubeMode EventMode { get; set; }

		public MouseClickType ClickType { get; set; }

		public string ObjectName { get; set; }

		public string AmbientPath { get; set; }

		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 Position { get; set; }

		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 EulerAngles { get; set; }

		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 ObjectScale { get; set; } = Vector3.one;

		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 SizeScale { get; set; } = Vector3.one;

		public bool IsRepeat { get; set; }

		/// <summary>
		/// 觸發後隔幾個時辰重新出現
		/// </summary>
		public int Hours { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph Condition { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph Event { get; set; }

		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph LeaveEvent { get; set; }
	}
}
