/*
 * Resolves an attach-point value to one of four assignable transforms, and falls back to the
 * object's own transform when the chosen slot is unassigned or the value matches no case.
 */
using UnityEngine;

namespace Fenratro.Animation
{
	public class AnimalEffectPoint : MonoBehaviour
	{
		public Transform Head;
		public Transform Body;
		public Transform Foot;
		public Transform Top;

		public Transform GetAttachPointTransform(AnimalAttachPoint point)
		{
			Transform result = null;
			switch (point)
			{
				case AnimalAttachPoint.Head:
					result = Head;
					break;
				case AnimalAttachPoint.Body:
					result = Body;
					break;
				case AnimalAttachPoint.Foot:
					result = Foot;
					break;
				case AnimalAttachPoint.Top:
					result = Top;
					break;
			}

			return result ?? transform;
		}
	}
}
