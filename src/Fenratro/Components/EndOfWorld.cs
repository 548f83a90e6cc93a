using UnityEngine;

namespace Fenratro.Components
{
	// 世界邊界: 偵測到的物件進入時推回邊界外
	public class EndOfWorld : MonoBehaviour
	{
		public string detectTag;

		private void OnTriggerEnter(Collider other)
		{
			if (other.tag != detectTag)
				return;

			Bounds bounds = GetComponent<Collider>().bounds;
			Vector3 position = other.transform.position;
			float left = position.x - bounds.min.x;
			float right = bounds.max.x - position.x;
			float back = position.z - bounds.min.z;
			float front = bounds.max.z - position.z;
			float min = Mathf.Min(Mathf.Min(left, right), Mathf.Min(back, front));
			if (min == left)
				position.x = bounds.min.x;
			else if (min == right)
				position.x = bounds.max.x;
			else if (min == back)
				position.z = bounds.min.z;
			else
				position.z = bounds.max.z;
			other.transform.position = position;
		}
	}
}
