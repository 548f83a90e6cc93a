using System.Collections.Generic;
using Artemis;
using Artemis.Attributes;
using Artemis.System;

namespace Fenratro.Features
{
	/// <summary>
	/// 把有位置的剔除組件交給 CullingManager, 每幀更新位置
	/// </summary>
	[ArtemisEntitySystem]
	public class CullingSystem : EntityComponentProcessingSystem<CullingComponent, PositionComponent>
	{
		private readonly Dictionary<Entity, CullingComponent> added = new Dictionary<Entity, CullingComponent>();

		public override void OnAdded(Entity entity)
		{
			var culling = entity.GetComponent<CullingComponent>();
			added[entity] = culling;
			Game.Culler.Add(culling, entity.GetComponent<PositionComponent>().Position);
		}

		public override void OnRemoved(Entity entity)
		{
			if (added.Remove(entity, out var culling))
			{
				Game.Culler.Remove(culling);
			}
		}

		public override void Process(Entity entity, CullingComponent culling, PositionComponent position)
		{
			if (culling != null && position != null)
			{
				Game.Culler.Update(culling, position.Position);
			}
		}
	}
}
