// Stand-in for Instant Occlusion Culling's terrain component (IOCterrain, global namespace): nothing is culled here.
using UnityEngine;

public class IOCterrain : MonoBehaviour
{
}
