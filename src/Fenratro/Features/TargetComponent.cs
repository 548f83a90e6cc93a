using System.Collections.Generic;
using Artemis;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 玩家可以選取的目標: 名稱, 可執行的動作, 位置
	/// </summary>
	public class TargetComponent : ITargetEntity, IGameComponent
	{
		private Entity owner;

		public string Name { get; }

		public Dictionary<MouseClickType, ITargetAction> ActionList { get; } = new Dictionary<MouseClickType, ITargetAction>();

		public string Description { get; set; }

		public Vector3 Position
		{
			get
			{
				var obj = owner?.GetBaseComponent<ObjectComponent>()?.Object;
				if (obj != null)
				{
					return obj.transform.position;
				}
				return owner?.GetComponent<PositionComponent>()?.Position ?? Vector3.zero;
			}
		}

		public float Height
		{
			get
			{
				var collider = owner?.GetBaseComponent<ObjectComponent>()?.Object?.GetComponent<Collider>();
				return collider != null && collider.bounds.size.y > 0 ? collider.bounds.size.y : GameConfig.NpcCapsuleHeight;
			}
		}

		public Vector3 TopPoint => Position + Vector3.up * Height;

		public TargetComponent(string name)
		{
			Name = name;
		}

		public Entity GetEntity()
		{
			return owner;
		}

		public void OnEnabled(Entity e)
		{
			owner = e;
		}

		public void OnDisabled(Entity e)
		{
			owner = null;
		}
	}
}
