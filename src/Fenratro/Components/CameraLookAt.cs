using UnityEngine;

namespace Fenratro.Components
{
	/// <summary>
	/// 攝影機鎖定看著目標
	/// </summary>
	public class CameraLookAt : MonoBehaviour
	{
		public GameObject target;

		private void LateUpdate()
		{
			if (target != null)
			{
				transform.rotation = Quaternion.LookRotation(target.transform.position - transform.position);
			}
		}
	}
}
