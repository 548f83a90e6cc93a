using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnsureDepthCameraLayer : MonoBehaviour {
    [SerializeField] private Camera depthCamera;
    [SerializeField] private CapsuleCollider target;
    [SerializeField] private LayerMask mask;
}
