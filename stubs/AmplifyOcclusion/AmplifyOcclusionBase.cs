// Stand-in for Amplify Occlusion (AmplifyOcclusionBase, global namespace): the camera effect component, switched on and off; nothing is rendered here.
using UnityEngine;

public class AmplifyOcclusionBase : MonoBehaviour
{
}
