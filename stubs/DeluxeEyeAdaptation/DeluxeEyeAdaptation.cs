// Stand-in for Deluxe Eye Adaptation (DeluxeEyeAdaptation): the camera effect component, switched on and off; nothing is rendered here.
using UnityEngine;

namespace DeluxeEyeAdaptation
{
	public class DeluxeEyeAdaptation : MonoBehaviour
	{
	}
}
