using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Controller
{
	/// <summary>
	/// 輸入管理: 鍵盤, 手把, 滑鼠的輸入送給最後Push的IControllable
	/// </summary>
	public class InputManager
	{
		private readonly List<IControllable> controllables = new List<IControllable>();

		private readonly KeyboardControl keyboard;
		private readonly JoystickControl joystick;
		private readonly MouseControl mouse = new MouseControl();
		private readonly Control[] controls;

		private bool uiMode;

		public Control CurrentInput { get; private set; }

		/// <summary>
		/// 顯示滑鼠游標操作UI
		/// </summary>
		public bool UIMode
		{
			get { return uiMode; }
			set
			{
				uiMode = value;
				Cursor.visible = value;
			}
		}

		public InputManager()
		{
			keyboard = LoadData<KeyboardControl>("hotkey.json") ?? GetDefaultKeyboard();
			joystick = LoadData<JoystickControl>("hotkey_joystick.json") ?? GetDefaultJoystick();
			controls = new Control[] { keyboard, joystick, mouse };
			CurrentInput = keyboard;
		}

		public void Push(IControllable controllable)
		{
			controllables.Remove(controllable);
			controllables.Add(controllable);
		}

		public void Pop(IControllable controllable)
		{
			controllables.Remove(controllable);
		}

		public void Update()
		{
			var top = controllables.Count > 0 ? controllables[controllables.Count - 1] : null;
			Control used = null;
			var move = Vector2.zero;
			foreach (var control in controls)
			{
				if (control.Process(top))
				{
					used = control;
				}
				move += control.GetMove();
			}
			if (used != null && used != CurrentInput)
			{
				CurrentInput = used;
				top?.OnMouseControl(used.InputType == InputType.Mouse);
			}
			top?.OnMove(Vector2.ClampMagnitude(move, 1f));
		}

		public List<InputEventArgs> GetMapping<T>() where T : Control
		{
			return Get<T>().Mapping;
		}

		public KeyCode GetKeyCode<T>(Key key) where T : Control
		{
			var e = Get<T>().Mapping.Find(k => k.Key == key);
			return e == null ? KeyCode.None : e.KeyCode;
		}

		public void SetKeyCode<T>(string id, Key key, KeyCode code) where T : Control
		{
			var mapping = Get<T>().Mapping;
			var e = mapping.Find(k => k.ID == id);
			if (e == null)
			{
				mapping.Add(new InputEventArgs { ID = id, Key = key, KeyCode = code });
				return;
			}
			e.Key = key;
			e.KeyCode = code;
		}

		public void SaveData<T>(string file) where T : Control
		{
			File.WriteAllText(file, JsonConvert.SerializeObject(Get<T>().Mapping, Formatting.Indented));
		}

		public KeyboardControl GetDefaultKeyboard()
		{
			return KeyboardControl.CreateDefault();
		}

		public JoystickControl GetDefaultJoystick()
		{
			return JoystickControl.CreateDefault();
		}

		private Control Get<T>() where T : Control
		{
			foreach (var control in controls)
			{
				if (control is T)
				{
					return control;
				}
			}
			return null;
		}

		private static T LoadData<T>(string file) where T : Control, new()
		{
			if (!File.Exists(file))
			{
				return null;
			}
			var control = new T();
			control.Mapping = JsonConvert.DeserializeObject<List<InputEventArgs>>(File.ReadAllText(file));
			return control;
		}
	}
}
