using System.Collections.Generic;
using QuikGraph;
using UnityEngine;

namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 街道圖的一段路: 兩個路口之間, 可經過彎道點
	/// </summary>
	public class StreetEdge : IEdge<StreetVertex>
	{
		public StreetVertex Source { get; }

		public StreetVertex Target { get; }

		public float Radius { get; set; } = 1f;

		/// <summary>
		/// 彎道經過的點 (不含兩端)
		/// </summary>
		public List<Vector3> Curve { get; } = new List<Vector3>();

		public bool IsCurve => Curve.Count > 0;

		public float Length
		{
			get
			{
				var points = Points();
				float length = 0;
				for (int i = 1; i < points.Count; i++)
				{
					length += Vector3.Distance(points[i - 1], points[i]);
				}
				return length;
			}
		}

		public StreetEdge(StreetVertex source, StreetVertex target)
		{
			Source = source;
			Target = target;
		}

		/// <summary>
		/// 沿路 0~1 的位置
		/// </summary>
		public Vector3 CurvedPointAtTime(float time)
		{
			var points = Points();
			float remain = Mathf.Clamp01(time) * Length;
			for (int i = 1; i < points.Count; i++)
			{
				float segment = Vector3.Distance(points[i - 1], points[i]);
				if (remain <= segment && segment > 0)
				{
					return Vector3.Lerp(points[i - 1], points[i], remain / segment);
				}
				remain -= segment;
			}
			return Target.Position;
		}

		/// <summary>
		/// 路上離 position 最近的點, index 為所在的段
		/// </summary>
		public Vector3 ToEdgePoint(Vector3 position, ref int index)
		{
			var points = Points();
			Vector3 nearest = Source.Position;
			float min = float.MaxValue;
			for (int i = 1; i < points.Count; i++)
			{
				var point = ClosestPoint(points[i - 1], points[i], position);
				float d = (point - position).sqrMagnitude;
				if (d < min)
				{
					min = d;
					nearest = point;
					index = i - 1;
				}
			}
			return nearest;
		}

		/// <summary>
		/// 從起點沿路到 position 投影點的距離
		/// </summary>
		public float ToEdgeDistance(Vector3 position)
		{
			int index = 0;
			var point = ToEdgePoint(position, ref index);
			var points = Points();
			float distance = 0;
			for (int i = 1; i <= index; i++)
			{
				distance += Vector3.Distance(points[i - 1], points[i]);
			}
			return distance + Vector3.Distance(points[index], point);
		}

		/// <summary>
		/// position 所在路段的水平法線
		/// </summary>
		public Vector3 Normal(Vector3 position)
		{
			int index = 0;
			ToEdgePoint(position, ref index);
			var points = Points();
			Vector3 dir = points[index + 1] - points[index];
			dir.y = 0;
			return Vector3.Cross(Vector3.up, dir).normalized;
		}

		public void Draw()
		{
			var points = Points();
			for (int i = 1; i < points.Count; i++)
			{
				Gizmos.DrawLine(points[i - 1], points[i]);
			}
		}

		private List<Vector3> Points()
		{
			var points = new List<Vector3> { Source.Position };
			points.AddRange(Curve);
			points.Add(Target.Position);
			return points;
		}

		private static Vector3 ClosestPoint(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float sqr = ab.sqrMagnitude;
			if (sqr <= 0)
			{
				return a;
			}
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / sqr);
		}
	}
}
