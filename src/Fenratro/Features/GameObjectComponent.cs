using Artemis.Interface;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 場景中當作實體的物件
	/// </summary>
	public class GameObjectComponent : IComponent
	{
		public GameObject Object { get; }

		public GameObjectComponent(GameObject obj)
		{
			Object = obj;
		}
	}
}
