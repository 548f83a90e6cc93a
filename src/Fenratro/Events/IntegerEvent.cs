using System;

namespace Fenratro.Events
{
	[Serializable]
	public class IntegerEvent : UnityEngine.Events.UnityEvent<int>
	{
	}
}
