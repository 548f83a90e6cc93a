using Fenratro.Events;
using UnityEngine;

namespace Fenratro.Animation
{
	/// <summary>
	/// 動畫事件: 在物件上產生特效, timeout 秒後消失
	/// </summary>
	public class EffectEventNode : AnimatorEventNode
	{
		public string prefabName;

		public float timeout;

		public override void Execute(GameObject parent)
		{
			Game.Event.Send(new EffectEventArgs
			{
				Source = parent,
				PrefabPath = prefabName,
				Duration = timeout
			});
		}
	}
}
