using UnityEngine;

namespace Fenratro.Controller
{
	public class KeyboardControl : Control
	{
		public override InputType InputType => InputType.Keyboard;

		/// <summary>
		/// 預設鍵盤按鍵
		/// </summary>
		public static KeyboardControl CreateDefault()
		{
			var control = new KeyboardControl();
			control.Add("Up", Key.Up, KeyCode.W);
			control.Add("Down", Key.Down, KeyCode.S);
			control.Add("Left", Key.Left, KeyCode.A);
			control.Add("Right", Key.Right, KeyCode.D);
			control.Add("Up2", Key.Up, KeyCode.UpArrow);
			control.Add("Down2", Key.Down, KeyCode.DownArrow);
			control.Add("Left2", Key.Left, KeyCode.LeftArrow);
			control.Add("Right2", Key.Right, KeyCode.RightArrow);
			control.Add("NumberUp", Key.NumberUp, KeyCode.Keypad8);
			control.Add("NumberDown", Key.NumberDown, KeyCode.Keypad2);
			control.Add("NumberLeft", Key.NumberLeft, KeyCode.Keypad4);
			control.Add("NumberRight", Key.NumberRight, KeyCode.Keypad6);
			control.Add("LB", Key.LB, KeyCode.Q);
			control.Add("RB", Key.RB, KeyCode.E);
			control.Add("LT", Key.LT, KeyCode.Z);
			control.Add("RT", Key.RT, KeyCode.C);
			control.Add("Confrim", Key.Confrim, KeyCode.Space);
			control.Add("Confrim2", Key.Confrim, KeyCode.Return);
			control.Add("Cancel", Key.Cancel, KeyCode.Escape);
			control.Add("X", Key.X, KeyCode.F);
			control.Add("Y", Key.Y, KeyCode.R);
			control.Add("Jump", Key.Jump, KeyCode.LeftAlt);
			control.Add("AddSpeed", Key.AddSpeed, KeyCode.LeftShift);
			control.Add("AutoRun", Key.AutoRun, KeyCode.CapsLock);
			control.Add("System", Key.System, KeyCode.F10);
			control.Add("SaveGame", Key.SaveGame, KeyCode.F5);
			control.Add("Main", Key.Main, KeyCode.Tab);
			control.Add("Team", Key.Team, KeyCode.I);
			control.Add("Skill", Key.Skill, KeyCode.K);
			control.Add("Talent", Key.Talent, KeyCode.T);
			control.Add("Map", Key.Map, KeyCode.M);
			control.Add("Achievement", Key.Achievement, KeyCode.J);
			control.Add("Alchemy", Key.Alchemy, KeyCode.L);
			control.Add("ShowHerb", Key.ShowHerb, KeyCode.H);
			control.Add("Steal", Key.Steal, KeyCode.G);
			control.Add("Ambush", Key.Ambush, KeyCode.V);
			control.Add("SkillShortcut1", Key.SkillShortcut1, KeyCode.Alpha1);
			control.Add("SkillShortcut2", Key.SkillShortcut2, KeyCode.Alpha2);
			control.Add("SkillShortcut3", Key.SkillShortcut3, KeyCode.Alpha3);
			control.Add("SkillShortcut4", Key.SkillShortcut4, KeyCode.Alpha4);
			control.Add("SkillShortcut5", Key.SkillShortcut5, KeyCode.Alpha5);
			control.Add("SkillShortcut6", Key.SkillShortcut6, KeyCode.Alpha6);
			control.Add("SkillShortcut7", Key.SkillShortcut7, KeyCode.Alpha7);
			control.Add("OpenInventory", Key.OpenInventory, KeyCode.B);
			control.Add("OpenLearnedSkill", Key.OpenLearnedSkill, KeyCode.N);
			control.Add("BattleRest", Key.BattleRest, KeyCode.X);
			control.Add("BattleWaiting", Key.BattleWaiting, KeyCode.Y);
			control.Add("ScreenShot", Key.ScreenShot, KeyCode.F12);
			control.Add("ShowCursor", Key.ShowCursor, KeyCode.LeftControl);
			return control;
		}
	}
}
