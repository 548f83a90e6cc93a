// Stand-in for the camera's per-layer culling script (PerLayerCulling, global namespace, third-party): keeps its distance multiplier; nothing is culled here.
using UnityEngine;

public class PerLayerCulling : MonoBehaviour
{
	public float distanceMultiplier = 1f;
}
