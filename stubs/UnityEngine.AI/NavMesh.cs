// Stand-in for Unity (UnityEngine.AI): navigation. No navigation mesh is baked here, so the whole world counts as open ground: points sample to themselves, paths are straight lines, nothing blocks a ray.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] points = new Vector3[0];
		public Vector3[] corners => (Vector3[])points.Clone();
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		public int GetCornersNonAlloc(Vector3[] results)
		{
			int n = System.Math.Min(results.Length, points.Length);
			System.Array.Copy(points, results, n);
			return n;
		}
	}

	public sealed class NavMeshData : Object { }

	public struct NavMeshDataInstance
	{
		internal NavMeshData data;
		public void Remove() { NavMesh.loaded.Remove(data); }
	}

	public struct NavMeshLinkData
	{
		public Vector3 startPosition;
		public Vector3 endPosition;
		public float costModifier;
		public bool bidirectional;
		public float width;
		public int area;
		public int agentTypeID;
	}

	public struct NavMeshLinkInstance
	{
		internal int id;
		public void Remove() { NavMesh.links.Remove(id); }
	}

	public struct NavMeshBuildSettings
	{
		public int agentTypeID { get; set; }
		public float agentRadius { get; set; }
		public float agentHeight { get; set; }
		public float agentSlope { get; set; }
		public float agentClimb { get; set; }
	}

	public enum NavMeshBuildSourceShape { Mesh = 0, Capsule = 4 }

	public enum NavMeshCollectGeometry { RenderMeshes = 0, PhysicsColliders = 1 }

	public struct NavMeshBuildMarkup { }

	public struct NavMeshBuildSource
	{
		public Matrix4x4 transform { get; set; }
		public Vector3 size { get; set; }
		public NavMeshBuildSourceShape shape { get; set; }
		public int area { get; set; }
		public Object sourceObject { get; set; }
	}

	public static class NavMeshBuilder
	{
		// no scene geometry to collect: the results are cleared and stay empty
		public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results) => results.Clear();
		// nothing to bake: the operation completes on the next frame
		public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds) => new AsyncOperation();
	}

	public static class NavMesh
	{
		internal static readonly HashSet<NavMeshData> loaded = new HashSet<NavMeshData>();
		internal static readonly Dictionary<int, NavMeshLinkData> links = new Dictionary<int, NavMeshLinkData>();
		static int nextLink;

		public static NavMeshDataInstance AddNavMeshData(NavMeshData data)
		{
			if (data != null) loaded.Add(data);
			return new NavMeshDataInstance { data = data };
		}
		public static void RemoveNavMeshData(NavMeshDataInstance handle) { handle.Remove(); }
		public static NavMeshLinkInstance AddLink(NavMeshLinkData link)
		{
			links[++nextLink] = link;
			return new NavMeshLinkInstance { id = nextLink };
		}
		public static void RemoveLink(NavMeshLinkInstance handle) { handle.Remove(); }
		public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings { agentTypeID = agentTypeID, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f };

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, distance = 0, mask = areaMask, hit = true, normal = Vector3.up };
			return true;
		}
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.points = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
		// answers whether something blocks the straight line: nothing does
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition), mask = areaMask, normal = Vector3.zero };
			return false;
		}
		// open ground has no edge
		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, distance = Mathf.Infinity, mask = areaMask };
			return false;
		}
	}
}
