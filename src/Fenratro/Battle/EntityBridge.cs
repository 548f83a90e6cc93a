using Artemis;
using UnityEngine;

namespace Fenratro.Battle
{
	/// <summary>
	/// 由 GameObject 找回所屬的 Entity
	/// </summary>
	public class EntityBridge : MonoBehaviour
	{
		public Entity Entity { get; set; }
	}
}
