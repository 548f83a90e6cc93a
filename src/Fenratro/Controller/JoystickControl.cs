using UnityEngine;

namespace Fenratro.Controller
{
	public class JoystickControl : Control
	{
		public override InputType InputType => InputType.Joystick;

		/// <summary>
		/// 左搖桿方向, 加上十字鍵
		/// </summary>
		public override Vector2 GetMove()
		{
			var move = new Vector2(UnityEngine.Input.GetAxis("Horizontal"), UnityEngine.Input.GetAxis("Vertical"));
			return move == Vector2.zero ? base.GetMove() : move;
		}

		/// <summary>
		/// 預設手把按鍵
		/// </summary>
		public static JoystickControl CreateDefault()
		{
			var control = new JoystickControl();
			control.Add("Confrim", Key.Confrim, KeyCode.JoystickButton0);
			control.Add("Cancel", Key.Cancel, KeyCode.JoystickButton1);
			control.Add("X", Key.X, KeyCode.JoystickButton2);
			control.Add("Y", Key.Y, KeyCode.JoystickButton3);
			control.Add("LB", Key.LB, KeyCode.JoystickButton4);
			control.Add("RB", Key.RB, KeyCode.JoystickButton5);
			control.Add("Main", Key.Main, KeyCode.JoystickButton6);
			control.Add("System", Key.System, KeyCode.JoystickButton7);
			control.Add("LeftAnalogPress", Key.LeftAnalogPress, KeyCode.JoystickButton8);
			control.Add("RightAnalogPress", Key.RightAnalogPress, KeyCode.JoystickButton9);
			return control;
		}
	}
}
