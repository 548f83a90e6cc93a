// Stand-in for Realistic Eye Movements (RealisticEyeMovements): the eye and head animator keeps the eyelid values set on it; no bones move here.
using UnityEngine;

namespace RealisticEyeMovements
{
	public class ControlData
	{
		public float leftEyelid, rightEyelid, eyeWidenOrSquint;

		public void UpdateEyelids(float leftEyelid, float rightEyelid, float eyeWidenOrSquint)
		{
			this.leftEyelid = leftEyelid;
			this.rightEyelid = rightEyelid;
			this.eyeWidenOrSquint = eyeWidenOrSquint;
		}
	}

	public class EyeAndHeadAnimator : MonoBehaviour
	{
		public ControlData controlData = new ControlData();
	}
}
