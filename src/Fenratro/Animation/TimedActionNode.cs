/*
 * Abstract node whose Length defaults to one. Its parameterless Execute spawns a plane that is
 * destroyed after one second.
 */
using UnityEngine;

namespace Fenratro.Animation
{
	public abstract class TimedActionNode : AnimatorEventNode
	{
		public float Length { get; set; }

		public TimedActionNode()
		{
			Length = 1f;
		}

		public override void Execute()
		{
			Object.Destroy(GameObject.CreatePrimitive(PrimitiveType.Plane), 1);
		}

		static GUIStyle Style;
	}
}
