using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 樹狀圖節點的基底
	/// </summary>
	public class BaseNode
	{
		public string Id { get; set; }

		/// <summary>
		/// 在介面上的位置
		/// </summary>
		public Vector3 Postion { get; set; }

		[JsonIgnore]
		public eSkillNodeType CurrentState { get; set; }
	}
}
