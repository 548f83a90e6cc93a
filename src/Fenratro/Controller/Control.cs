using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Controller
{
	/// <summary>
	/// 輸入設備: 按鍵對應, 每幀讀取輸入送給目前的IControllable
	/// </summary>
	public abstract class Control : IInputHandler
	{
		public abstract InputType InputType { get; }

		public List<InputEventArgs> Mapping { get; set; } = new List<InputEventArgs>();

		/// <summary>
		/// 送出本幀的按鍵, 有輸入時回傳true
		/// </summary>
		public virtual bool Process(IControllable controllable)
		{
			bool used = false;
			foreach (var e in Mapping)
			{
				e.Type = InputType;
				if (UnityEngine.Input.GetKeyDown(e.KeyCode))
				{
					e.Status = true;
					e.HeldTime = 0f;
					used = true;
					controllable?.OnKeyDown(e);
				}
				else if (e.Status && UnityEngine.Input.GetKey(e.KeyCode))
				{
					used = true;
					if (e.IsKeyHeld(Time.deltaTime))
					{
						controllable?.OnKeyHeld(e);
					}
				}
				else if (e.Status)
				{
					e.Status = false;
					e.HeldTime = 0f;
					used = true;
					controllable?.OnKeyUp(e);
				}
			}
			return used;
		}

		/// <summary>
		/// 方向鍵按住時的移動方向
		/// </summary>
		public virtual Vector2 GetMove()
		{
			var move = Vector2.zero;
			foreach (var e in Mapping)
			{
				if (!e.Status)
				{
					continue;
				}
				switch (e.Key)
				{
					case Key.Up: move.y += 1f; break;
					case Key.Down: move.y -= 1f; break;
					case Key.Left: move.x -= 1f; break;
					case Key.Right: move.x += 1f; break;
				}
			}
			return Vector2.ClampMagnitude(move, 1f);
		}

		protected void Add(string id, Key key, KeyCode code)
		{
			Mapping.Add(new InputEventArgs { ID = id, Key = key, KeyCode = code, Type = InputType });
		}
	}
}
