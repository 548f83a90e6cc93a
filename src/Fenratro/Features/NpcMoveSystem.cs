using Artemis;
using Artemis.Attributes;
using Artemis.System;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 探索模式中推進 NPC 的行走
	/// </summary>
	[ArtemisEntitySystem]
	public class NpcMoveSystem : EntityComponentProcessingSystem<NpcMoveComponent>
	{
		public override void Process(Entity entity, NpcMoveComponent component)
		{
			component?.Update(Time.deltaTime);
		}
	}
}
