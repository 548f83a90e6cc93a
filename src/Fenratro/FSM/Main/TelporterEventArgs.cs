using System;
using UnityEngine;

namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 傳送到的位置
	/// </summary>
	public class TelporterEventArgs : EventArgs
	{
		public Vector3 Position { get; set; }
	}
}
