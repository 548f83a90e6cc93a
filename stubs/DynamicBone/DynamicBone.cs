// Stand-in for Dynamic Bone (global namespace): bone chains keep their settings; no physics is simulated here.
using System.Collections.Generic;
using UnityEngine;

public class DynamicBoneCollider : MonoBehaviour
{
}

public class DynamicBone : MonoBehaviour
{
	public Transform m_Root;
	public Vector3 m_Force;
	public List<DynamicBoneCollider> m_Colliders;
	public List<Transform> m_Exclusions;
	public Transform m_ReferenceObject;
}
