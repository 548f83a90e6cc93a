using UnityEngine;

namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 街道圖的路口
	/// </summary>
	public class StreetVertex
	{
		public Vector3 Position { get; set; }

		public eAreaType AreaType { get; set; }

		public float Radius { get; set; } = 1f;

		public StreetVertex(Vector3 position, eAreaType areaType)
		{
			Position = position;
			AreaType = areaType;
		}
	}
}
