using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
	/// <summary>
	/// 戰場的區域 NavMesh, 其他角色當作障礙
	/// </summary>
	public class BattleNavMeshUpdater : MonoBehaviour
	{
		private const int NotWalkable = 1;

		public bool showDebugMesh;

		[SerializeField]
		private Vector3 size = new Vector3(80, 20, 80);

		private NavMeshData meshData;
		private NavMeshDataInstance instance;
		private readonly List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();
		private readonly List<NavMeshBuildSource> groundSources = new List<NavMeshBuildSource>();
		private readonly List<NavMeshBuildMarkup> markups = new List<NavMeshBuildMarkup>();

		private void OnEnable()
		{
			meshData = new NavMeshData();
			instance = NavMesh.AddNavMeshData(meshData);
		}

		private void OnDisable()
		{
			instance.Remove();
		}

		public void Build(Vector3 center, float agentRadius)
		{
			sources.Clear();
			Bake(center, size, agentRadius);
		}

		public void Build(List<BattleUnit> units, BattleUnit current)
		{
			Build(units, current, current.Position, size);
		}

		public void Build(List<BattleUnit> units, BattleUnit current, Vector3 center, Vector3 boundSize)
		{
			sources.Clear();
			foreach (var unit in units)
			{
				if (unit == current || unit.HP <= 0)
				{
					continue;
				}
				sources.Add(new NavMeshBuildSource()
				{
					shape = NavMeshBuildSourceShape.Capsule,
					transform = Matrix4x4.TRS(unit.Position, Quaternion.identity, Vector3.one),
					size = new Vector3(unit.Radius * 2, GameConfig.NpcCapsuleHeight, unit.Radius * 2),
					area = NotWalkable
				});
			}
			Bake(center, boundSize, current.Radius);
		}

		private void Bake(Vector3 center, Vector3 boundSize, float agentRadius)
		{
			var setting = NavMesh.GetSettingsByID(0);
			setting.agentRadius = agentRadius;
			var bounds = new Bounds(center, boundSize);
			NavMeshBuilder.CollectSources(bounds, ~0, NavMeshCollectGeometry.PhysicsColliders, 0, markups, groundSources);
			sources.InsertRange(0, groundSources);
			NavMeshBuilder.UpdateNavMeshDataAsync(meshData, setting, sources, bounds);
		}
	}
}
