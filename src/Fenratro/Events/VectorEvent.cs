using System;
using UnityEngine;

namespace Fenratro.Events
{
	[Serializable]
	public class VectorEvent : UnityEngine.Events.UnityEvent<Vector3>
	{
	}
}
