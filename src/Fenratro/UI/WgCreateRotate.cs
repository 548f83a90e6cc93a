/*
 * Turns its object by the rotation Euler angles on every physics step, so the spin speed depends
 * on the fixed timestep.
 */
using UnityEngine;

namespace Fenratro.UI
{
	public class WgCreateRotate : MonoBehaviour
	{
		[SerializeField] Vector3 rotation;

		private void FixedUpdate()
		{
			transform.Rotate(rotation);
		}
	}
}
