/*
 * Orbits a camera around the centre of a list of target objects. LateUpdate eases the look
 * position toward that centre and can adjust the distance so each target's renderer bounds stay in
 * view. It then eases rotation and distance toward relativePosition and places the camera behind
 * the look point. Mouse drag and scroll edit relativePosition after the camera has been placed, so
 * input shows on the next frame. AddTarget and RemoveTarget keep target and the bounds dictionary
 * in step.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Fenratro.Components
{
    public class FightCamera : MonoBehaviour
    {
        public List<GameObject> target = new List<GameObject>();
        /// <summary>
        /// Bounds are stored relative to each target's position when the target is added, so they
        /// follow the object but do not update if its renderers change.
        /// </summary>
        private Dictionary<GameObject, Bounds> boundary = new Dictionary<GameObject, Bounds>();

        public float distanceLimit = 10f;
        public float speed = 5f;
        public float rotationSpeed = 5f;
        /// <summary>
        /// x is pitch in degrees, y is yaw in degrees, and z is the distance from the look
        /// position.
        /// </summary>
        public Vector3 relativePosition = new Vector3(30f, 0f, 10f);
        public Vector3 correction = Vector3.zero;
        public bool lockTarget;
        public Vector3 currentLookPosition;
        public Quaternion currentRotation;
        public float currentDistance;
        public bool keepObjectInFrustum;
        public float collisionSphereRadius = 0.25f;
        public LayerMask mask;
        private GameObject dummyObject;
        void Awake()
        {
            currentDistance = relativePosition.z;
            // The child object is moved to the look position every frame, which gives other code a
            // transform at that point.
            dummyObject = new GameObject("CameraLookPosition");
            dummyObject.transform.parent = this.gameObject.transform;            
        }
        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is added or
        /// reset. It needs a Camera component on the same object.
        /// </summary>
        public void Reset()
        {
            speed = rotationSpeed = 5f;
            target.Clear();
            boundary.Clear();
            relativePosition = Vector3.zero;
            this.transform.position = Vector3.zero;
            this.transform.rotation = Quaternion.identity;
            GetComponent<Camera>().nearClipPlane = 1f;
            keepObjectInFrustum = false;
            lockTarget = false;
        }
        /// <summary>
        /// Clamps t to 0..1 and moves each axis that fraction of the way from a to b; e.g. a = 0, b
        /// = 10 and t = 0.25 give 2.5, while t = 3 gives 10.
        /// </summary>
        Vector3 NewLerp(Vector3 a, Vector3 b, float t)
        {
            if (t < 0f) t = 0f;
            else if (t > 1f) t = 1f;

            a.x += (b.x - a.x) * t;
            a.y += (b.y - a.y) * t;
            a.z += (b.z - a.z) * t;
            return a;
        }
        void LateUpdate()
        {
            if (target == null) return;
            if (target.Count == 0) return;

            // With deltaTime 0.02 and speed 5, t is 0.1, so each frame the look point covers a
            // tenth of the remaining gap.
            currentLookPosition = NewLerp(currentLookPosition, CalculateCentroid(), Time.deltaTime * speed);
            if (keepObjectInFrustum)
            {
                float maxOffset = 0f;

                foreach (var item in boundary)
                {
                    if (null == item.Key) continue;

                    // Two corners of each target's bounds are projected into viewport space and
                    // recentred, so the screen centre is 0 and the edges are ±0.5.
                    Vector3 viewPos = GetComponent<Camera>().WorldToViewportPoint(item.Key.transform.position + item.Value.max);
                    viewPos.x -= 0.5f;
                    viewPos.y -= 0.5f;
                    maxOffset = Mathf.Max(maxOffset, Mathf.Abs(viewPos.x), Mathf.Abs(viewPos.y));

                    viewPos = GetComponent<Camera>().WorldToViewportPoint(item.Key.transform.position + item.Value.min);
                    viewPos.x -= 0.5f;
                    viewPos.y -= 0.5f;
                    maxOffset = Mathf.Max(maxOffset, Mathf.Abs(viewPos.x), Mathf.Abs(viewPos.y));
                }

                if (maxOffset > 0f)
                {
                    // ratio is the worst offset as a fraction of the half-screen. Above 1 a target
                    // is off screen and the distance grows at speed; below 1 it shrinks at rate 1.
                    // E.g. an offset of 0.6 gives ratio 1.2, so the distance eases toward 20%
                    // more.
                    float ratio = maxOffset / 0.5f;
                    float finalSpeed = ratio > 1f ? speed : 1f;
                    relativePosition.z = Mathf.Lerp(relativePosition.z, relativePosition.z * ratio, Time.deltaTime * finalSpeed);
                    // distanceLimit acts here as the minimum distance.
                    if (relativePosition.z < distanceLimit) relativePosition.z = distanceLimit;
                }

                // In framing mode, yaw follows twice the look position's world X and replaces any
                // yaw set by mouse drag.
                relativePosition.y = currentLookPosition.x * 2;//For faster look at object
            }

            Quaternion neededRotation = Quaternion.Euler(relativePosition.x, relativePosition.y, 0f);
            currentRotation = Quaternion.Lerp(currentRotation, neededRotation, Time.deltaTime * rotationSpeed);
            // A NaN rotation is replaced with identity, which keeps the transform valid if the
            // interpolation goes wrong.
            if (float.IsNaN(currentRotation.x) || float.IsNaN(currentRotation.y) || float.IsNaN(currentRotation.z) || float.IsNaN(currentRotation.w)) currentRotation = Quaternion.identity;
            currentDistance = Mathf.Lerp(currentDistance, relativePosition.z, Time.deltaTime * speed);
            GetComponent<Camera>().transform.rotation = currentRotation;
            // The camera sits currentDistance units back along its own forward axis from the look
            // position, so it always faces that point.
            GetComponent<Camera>().transform.position = -GetComponent<Camera>().transform.forward * currentDistance + currentLookPosition;
            dummyObject.transform.position = currentLookPosition;
            HandleMouseButton();
        }

        private void HandleMouseButton()
        {
            if (Input.GetMouseButtonDown(1))
            {                
                mouseDownPosition = Input.mousePosition;
            }

            if (Input.GetMouseButton(1))
            {
                // A right-button drag turns 4 pixels into 1 degree: vertical movement changes
                // pitch and horizontal movement changes yaw. The stored mouse position is
                // refreshed every frame, so each offset covers a single frame only.
                Vector3 offset = Input.mousePosition - mouseDownPosition;
                relativePosition.x -= offset.y * 0.25f;
                relativePosition.y += offset.x * 0.25f;
                mouseDownPosition = Input.mousePosition;
            }

            if (Input.mouseScrollDelta != Vector2.zero)
            {
                // Each scroll step changes the target distance by 0.5 units, and scrolling up
                // moves the camera closer; no limit applies here.
                relativePosition.z -= Input.mouseScrollDelta.y * 0.5f;
            }
        }
        private Vector3 mouseDownPosition;
        Vector3 CalculateCentroid()
        {
            Vector3 lookAtPosition = Vector3.zero;
            
            // A single live target is used directly. Otherwise each non-null target gets an equal
            // weight, so the result is their average, and with no live targets the result is just
            // correction.
            if (target.Count == 1 && target[0] != null)
            {              
                lookAtPosition = target[0].transform.position;
            }
            else
            {
                int validCount = 0;
                for (int i = 0; i < target.Count; ++i)
                    if (null != target[i]) ++validCount;
                // E.g. targets at (0,0,0) and (4,0,2) plus one null give validCount 2, weight 0.5
                // and a centre of (2,0,1).
                float weight = validCount > 0 ? 1f / validCount : 0f;
                for (int i = 0; i < target.Count; ++i)
                {
                    if (null == target[i]) continue;

                    lookAtPosition += target[i].transform.position * weight;
                }
            }
            
            return lookAtPosition + correction;
        }

        public void AddTarget(GameObject go)
        {
            // While lockTarget is set, new targets are ignored, but RemoveTarget still works.
            if (lockTarget) return;

            // A target is never added twice, but its bounds are recomputed on every call.
            if(!target.Contains(go))
                target.Add(go);
            if (go != null) boundary[go] = CalculateLocalBounds(go);
        }
        public void RemoveTarget(GameObject go)
        {
            target.Remove(go);
            if (go != null) boundary.Remove(go);
        }
        private Bounds CalculateLocalBounds(GameObject go)
        {
            // Starting from a zero-size box at the pivot keeps the pivot inside the bounds, even
            // when the renderers lie elsewhere.
            Bounds b = new Bounds(go.transform.position, Vector3.zero);
            foreach (var r in go.GetComponentsInChildren<Renderer>()) b.Encapsulate(r.bounds);
            // Subtracting the pivot makes the box local; LateUpdate adds the current position back
            // to reach world space.
            b.center -= go.transform.position;
            return b;
        }
        /// <summary>
        /// Jumps the look point and the camera position with no easing; rotation and distance keep
        /// their current values.
        /// </summary>
        public void SetLookPositionImmidiate()
        {
            currentLookPosition = CalculateCentroid();
            GetComponent<Camera>().transform.position = -GetComponent<Camera>().transform.forward * currentDistance + currentLookPosition;
        }
        /// <summary>
        /// Copies a rotation's pitch and yaw into relativePosition and leaves the distance
        /// unchanged.
        /// </summary>
        private void OnRotationChange(Quaternion rot)
        {
            relativePosition.x = rot.eulerAngles.x;
            relativePosition.y = rot.eulerAngles.y;
        }


    }
}
