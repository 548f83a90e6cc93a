using Artemis;
using Artemis.Interface;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 的行走: 依 MoveItem 的策略挑下一個點, 由 NpcMoveSystem 每幀推進
	/// </summary>
	public class NpcMoveComponent : IComponent
	{
		private readonly Entity owner;
		private readonly Vector3 origin;
		private int index;
		private int step = 1;

		public MoveItemComponent item;

		public Vector3 Position { get; set; }

		public Vector3 Forward { get; set; }

		public float Radius { get; set; } = 0.35f;

		public float MaxSpeed { get; set; } = 1f;

		public NpcMoveStrategy Strategy { get; } = new NpcMoveStrategy();

		public NpcMoveComponent(Entity owner, Vector3 position, MoveItemComponent item)
		{
			this.owner = owner;
			this.item = item;
			origin = position;
			Position = position;
		}

		public void Stand()
		{
			Strategy.Stop();
		}

		/// <summary>
		/// 照順序走, 走完回到第一個
		/// </summary>
		public void OrderWalk()
		{
			var points = item.Item.Points;
			if (points == null || points.Count == 0)
			{
				Strategy.Go(origin);
				return;
			}
			index %= points.Count;
			Strategy.Go(points[index]);
			index++;
		}

		/// <summary>
		/// 照順序走, 走完倒序回去
		/// </summary>
		public void Reverse()
		{
			var points = item.Item.Points;
			if (points == null || points.Count == 0)
			{
				Strategy.Go(origin);
				return;
			}
			if (points.Count > 1 && (index + step >= points.Count || index + step < 0))
			{
				step = -step;
			}
			index = Mathf.Clamp(index + step, 0, points.Count - 1);
			Strategy.Go(points[index]);
		}

		/// <summary>
		/// 在出生點的範圍內隨機走
		/// </summary>
		public void RandomRange()
		{
			var circle = Random.insideUnitCircle * item.Item.Range;
			Strategy.Go(origin + new Vector3(circle.x, 0, circle.y));
		}

		/// <summary>
		/// 從所有點中隨機挑一個
		/// </summary>
		public void RandomPoint()
		{
			var points = item.Item.Points;
			if (points == null || points.Count == 0)
			{
				Strategy.Go(origin);
				return;
			}
			Strategy.Go(points[Random.Range(0, points.Count)]);
		}

		public void GoToTarget(Vector3 target, float speed)
		{
			MaxSpeed = speed;
			Strategy.Go(target);
		}

		/// <summary>
		/// 朝目標前進一步
		/// </summary>
		public void Update(float deltaTime)
		{
			if (!Strategy.Moving)
			{
				return;
			}
			Vector3 dir = Strategy.Target - Position;
			dir.y = 0;
			float distance = dir.magnitude;
			float move = MaxSpeed * deltaTime;
			if (distance <= move)
			{
				Position = new Vector3(Strategy.Target.x, Position.y, Strategy.Target.z);
			}
			else
			{
				Forward = dir / distance;
				Position += Forward * move;
			}
			var pos = owner.GetComponent<PositionComponent>();
			if (pos != null)
			{
				pos.Position = Position;
				pos.Forward = Forward;
			}
			if (distance <= move)
			{
				Strategy.Arrive();
			}
		}
	}
}
