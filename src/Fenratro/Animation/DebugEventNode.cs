/*
 * Event node that logs its trigger time, message and the current frame count.
 */
using UnityEngine;

namespace Fenratro.Animation
{
	public class DebugEventNode : AnimatorEventNode
	{
		public string Message { get; set; }

		public override void Execute(GameObject go)
		{
			Logger.Log(this.time + " : " + Message + ", " + Time.frameCount);
		}
	}
}
