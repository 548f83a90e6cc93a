// Stand-in for Amplify Bloom (AmplifyBloom): the camera effect component, switched on and off; nothing is rendered here.
using UnityEngine;

namespace AmplifyBloom
{
	public class AmplifyBloomBase : MonoBehaviour
	{
	}
}
