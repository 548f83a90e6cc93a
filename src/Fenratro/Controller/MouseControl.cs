using UnityEngine;

namespace Fenratro.Controller
{
	public class MouseControl : Control
	{
		private Vector3 lastPosition;

		public override InputType InputType => InputType.Mouse;

		public MouseControl()
		{
			Add("MouseLeft", Key.MouseLeft, KeyCode.Mouse0);
			Add("MouseRight", Key.MouseRight, KeyCode.Mouse1);
			Add("MouseMiddle", Key.MouseMiddle, KeyCode.Mouse2);
		}

		/// <summary>
		/// 滑鼠按鍵, 移動滑鼠也算使用滑鼠
		/// </summary>
		public override bool Process(IControllable controllable)
		{
			bool used = base.Process(controllable);
			var position = UnityEngine.Input.mousePosition;
			if (position != lastPosition)
			{
				lastPosition = position;
				used = true;
			}
			return used;
		}

		public override Vector2 GetMove()
		{
			return Vector2.zero;
		}
	}
}
