using Fenratro.Utility;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.Battle
{
	public abstract partial class BattleProcessStrategy
	{
		/// <summary>
		/// 把目標沿攻擊方向推開 pushingDistance, 遇到 NavMesh 邊界即停
		/// </summary>
		protected void Pushing(DamageInfo info, BattleUnit target)
		{
			if (info.pushingDistance <= 0)
			{
				return;
			}
			var direction = target.Position - info.source.Position;
			direction.y = 0;
			if (direction == Vector3.zero)
			{
				return;
			}
			var end = target.Position + direction.normalized * info.pushingDistance;
			if (NavMesh.Raycast(target.Position, end, out NavMeshHit hit, BattleController.AreaMask))
			{
				end = hit.position;
			}
			target.Object.transform.DORaycastMove(end, controller.GroundMask, Vector3.Distance(target.Position, end) * pushSpeedPerSecond);
		}
	}
}
