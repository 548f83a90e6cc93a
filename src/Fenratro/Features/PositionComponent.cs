using Artemis.Interface;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 實體在世界中的位置與朝向
	/// </summary>
	public class PositionComponent : IComponent
	{
		public Vector3 Position { get; set; }

		public Vector3 Forward { get; set; }
	}
}
