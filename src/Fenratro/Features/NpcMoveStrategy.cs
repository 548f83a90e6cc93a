using System;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 一段行走: 走向目標, 到達時通知 MoveComplete
	/// </summary>
	public class NpcMoveStrategy
	{
		public event Action MoveComplete;

		public bool Moving { get; private set; }

		public Vector3 Target { get; private set; }

		public void Go(Vector3 target)
		{
			Target = target;
			Moving = true;
		}

		public void Stop()
		{
			Moving = false;
		}

		public void Arrive()
		{
			Moving = false;
			MoveComplete?.Invoke();
		}
	}
}
