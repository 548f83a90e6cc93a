// Stand-in for ootii Camera Controller and its input source (com.ootii.Cameras, com.ootii.Input; the game's modified copy): the rig keeps what is set on it, the camera is the one in its children.
using UnityEngine;

namespace com.ootii.Cameras
{
	public class CameraMotor
	{
		public float Distance;
	}

	public class CameraController : MonoBehaviour
	{
		Camera rigCamera;

		public Transform Anchor;
		public float ZoomMin;
		public float ZoomMax;
		public string ZoomActionAlias;
		public CameraMotor ActiveMotor = new CameraMotor();
		public com.ootii.Input.UnityInputSource InputSource;

		public Camera Camera
		{
			get { return rigCamera ? rigCamera : rigCamera = GetComponentInChildren<Camera>(); }
			set { rigCamera = value; }
		}

		// The game's addition: puts the camera's culling back to its defaults; nothing is culled here.
		public void SetDefaultCulling() { }
	}
}

namespace com.ootii.Input
{
	public class UnityInputSource : MonoBehaviour
	{
		public int ViewActivator;
		public float LTRTValue;
		public Vector2 RightJoyStickMove;
	}
}
