// Stand-in for Final IK (RootMotion.FinalIK): IK components keep their settings; the interaction system keeps the triggers it touches and ends an interaction at once (no IK is solved here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public enum FullBodyBipedEffector { LeftHand, RightHand }

	public class FullBodyBipedIK : MonoBehaviour
	{
	}

	public class GrounderFBBIK : MonoBehaviour
	{
		public float weight = 1f;
	}

	public class InteractionObject : MonoBehaviour
	{
	}

	public class InteractionTrigger : MonoBehaviour
	{
	}

	public class InteractionSystem : MonoBehaviour
	{
		public delegate void InteractionDelegate(FullBodyBipedEffector effectorType, InteractionObject interactionObject);

		public InteractionDelegate OnInteractionStop;

		readonly List<InteractionTrigger> triggers = new List<InteractionTrigger>();

		public void OnTriggerEnter(Collider c)
		{
			var trigger = c ? c.GetComponent<InteractionTrigger>() : null;
			if (trigger && !triggers.Contains(trigger))
				triggers.Add(trigger);
		}

		public int GetClosestTriggerIndex()
		{
			triggers.RemoveAll(t => !t);
			if (triggers.Count == 0)
				return -1;
			var closest = triggers.OrderBy(t => (t.transform.position - transform.position).sqrMagnitude).First();
			return triggers.IndexOf(closest);
		}

		public bool TriggerInteraction(int index, bool interrupt) { return index >= 0 && index < triggers.Count; }

		public bool StartInteraction(FullBodyBipedEffector effectorType, InteractionObject interactionObject, bool interrupt)
		{
			if (!interactionObject)
				return false;
			OnInteractionStop?.Invoke(effectorType, interactionObject);
			return true;
		}
	}
}
