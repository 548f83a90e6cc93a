using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuikGraph;
using QuikGraph.Algorithms;
using UnityEngine;

namespace Fenratro.Data.Graph
{
	/// <summary>
	/// 行人走的街道圖 (Config/StreetGraph.json)
	/// </summary>
	public class StreetGraph : UndirectedGraph<StreetVertex, StreetEdge>
	{
		private const string FilePath = "Config/StreetGraph.json";

		private class FileData
		{
			public List<StreetVertex> Vertices = new List<StreetVertex>();
			public List<EdgeData> Edges = new List<EdgeData>();
		}

		private class EdgeData
		{
			public int Source;
			public int Target;
			public float Radius = 1f;
			public List<Vector3> Curve = new List<Vector3>();
		}

		public StreetGraph() : base(false)
		{
		}

		public static StreetGraph LoadFromFile()
		{
			var graph = new StreetGraph();
			var bytes = Game.Resource?.LoadBytes(FilePath);
			if (bytes == null || bytes.Length == 0)
			{
				return graph;
			}
			var data = JsonConvert.DeserializeObject<FileData>(System.Text.Encoding.UTF8.GetString(bytes));
			graph.AddVertexRange(data.Vertices);
			foreach (var e in data.Edges)
			{
				var edge = new StreetEdge(data.Vertices[e.Source], data.Vertices[e.Target]) { Radius = e.Radius };
				edge.Curve.AddRange(e.Curve);
				graph.AddEdge(edge);
			}
			return graph;
		}

		/// <summary>
		/// 離 point 最近的路, score 為離路面 (半徑外) 的距離
		/// </summary>
		public StreetEdge MapPointToEdge(Vector3 point, out float score)
		{
			StreetEdge nearest = null;
			float min = float.MaxValue;
			foreach (var edge in Edges)
			{
				float d = Vector3.Distance(PointToEdge(point, edge), point);
				if (d < min)
				{
					min = d;
					nearest = edge;
				}
			}
			score = nearest == null ? float.MaxValue : min - nearest.Radius;
			return nearest;
		}

		public Vector3 PointToEdge(Vector3 point, StreetEdge edge)
		{
			int index = 0;
			return edge.ToEdgePoint(point, ref index);
		}

		/// <summary>
		/// 兩個路口之間依路長最短的路
		/// </summary>
		public IEnumerable<StreetEdge> ShortestPath(StreetVertex from, StreetVertex to)
		{
			var paths = this.ShortestPathsDijkstra(edge => edge.Length, from);
			return paths(to, out var path) ? path : Enumerable.Empty<StreetEdge>();
		}
	}
}
