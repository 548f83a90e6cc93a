/*
 * Each LateUpdate, moves this object toward target, and it also runs in edit mode. Vertical and
 * horizontal movement are smoothed separately, and each speeds up as the target's rigidbody moves
 * faster. A final pass pulls the whole position toward the target by the larger blend. When the
 * target is more than maxDistance away, the object jumps straight to it.
 */
using Fenratro;
using UnityEngine;

[ExecuteInEditMode]
public class SmoothFollow : MonoBehaviour {

    [SerializeField]
    private Transform target;

    [DisplayName("追蹤距離")]
    [SerializeField]
    private float maxDistance = 30;

    [DisplayName("水平 Lerp 距離上限")]
    [SerializeField]
    private float horizontalMaxDistance = 20;

    [SerializeField]
    [DisplayName("水平 Lerp 距離下限")]
    private float horizontalMinDistance = 10;

    [SerializeField]
    [DisplayName("水平延遲")]
    private float horizontalDeltaTime = 0.5f;


    [DisplayName("垂直 Lerp 距離上限")]
    [SerializeField]
    private float verticalMaxDistance = 20;

    [SerializeField]
    [DisplayName("垂直 Lerp 距離下限")]
    private float verticalMinDistance = 20;

    [DisplayName("垂直延遲")]
    [SerializeField]
    private float verticalDeltaTime = 0.5f;

    private float velocityY;

    private Vector2 velocityXZ;

    private Rigidbody rigidbody;

	// Use this for initialization
	void Awake () {
        // target must be assigned and carry a Rigidbody, since LateUpdate reads its velocity every
        // frame.
        rigidbody = target.GetComponent<Rigidbody>();
	}
	
    /// <summary>
    /// t is clamped to the 0 to 1 range, then a moves toward b by that fraction. For example,
    /// a=(0,0), b=(10,0) and t=0.3 give (3,0), and t=2 gives b.
    /// </summary>
    private Vector2 NewV2Lerp(Vector2 a, Vector2 b, float t)
    {
        if (t < 0)
        {
            t = 0;
        } else if (t > 1)
            t = 1;
        a.x += (b.x - a.x) * t;
        a.y += (b.y - a.y) * t;
        return a;
    }


    private Vector3 NewLerp(Vector3 a, Vector3 b, float t)
    {
        if (t < 0)
        {
            t = 0;
        }
        else if (t > 1)
            t = 1;
        a.x += (b.x - a.x) * t;
        a.y += (b.y - a.y) * t;
        a.z += (b.z - a.z) * t;
        return a;
    }

    // Update is called once per frame
    void LateUpdate () {
        var offset = target.position - transform.position;
        // Jumping to the target skips all smoothing for this frame, for example after the target
        // is moved far away.
        if(offset.magnitude > maxDistance)
        {
            transform.position = target.position;
            return;
        }

        var vy = Mathf.Abs(rigidbody.velocity.y);
        var vxz = new Vector2(rigidbody.velocity.x, rigidbody.velocity.z);


        // Speed is mapped to 0 to 1 between each minimum and maximum. For example, a horizontal
        // speed of 15 with the defaults of 10 and 20 gives 0.5. Both vertical defaults are 20, so
        // InverseLerp returns 0 for any vertical speed.
        var lerpAmountY = Mathf.InverseLerp(verticalMinDistance, verticalMaxDistance, vy);
        var lerpAmountXZ = Mathf.InverseLerp(horizontalMinDistance, horizontalMaxDistance, vxz.magnitude);

        // The rate goes from the delay value up to 1: an amount of 0.5 with a delay of 0.5 gives
        // 0.75. Multiplied by deltaTime, that covers 0.015 of the gap in a 0.02 s frame.
        float deltaY = Mathf.Lerp(verticalDeltaTime, 1, lerpAmountY);
        float deltaXZ = Mathf.Lerp(horizontalDeltaTime, 1, lerpAmountXZ);
        float newY = Mathf.Lerp(transform.position.y, target.position.y, deltaY * Time.deltaTime);

        var diffXZ = new Vector2(transform.position.x, transform.position.z);
        var targetXZ = new Vector2(target.position.x, target.position.z);

        diffXZ = NewV2Lerp(diffXZ, targetXZ, deltaXZ * Time.deltaTime);
        var newPosition = new Vector3(diffXZ.x, newY, diffXZ.y);
        // At a horizontal speed of 20 or more the larger amount is 1, so the object lands exactly
        // on the target.
        newPosition = NewLerp(newPosition, target.position, Mathf.Max(lerpAmountY, lerpAmountXZ));
        transform.position = newPosition;
    }
}
