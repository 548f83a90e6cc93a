using System;
using Fenratro.Map;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 建立導航網格區塊實體的參數
	/// </summary>
	public class NavMeshCreateEventArgs : EventArgs
	{
		public NavMeshManager NavMeshManager;

		public Vector3 Position;
	}
}
