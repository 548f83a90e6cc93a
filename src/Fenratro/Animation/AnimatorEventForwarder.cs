/*
 * Attaches to Animator states and re-raises Unity's state enter, update and exit callbacks as C#
 * events, so other code can react to state changes by subscribing.
 */
using System;
using UnityEngine;

namespace Fenratro.Animation
{
	public class AnimatorEventForwarder : StateMachineBehaviour
	{
		public event Action<Animator, AnimatorStateInfo, int> StateUpdate;
		public event Action<Animator, AnimatorStateInfo, int> StateEnter;
		public event Action<Animator, AnimatorStateInfo, int> StateExit;

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// An event with no subscribers is null, so each callback checks it before invoking.
			if (StateUpdate != null)
				StateUpdate(animator, stateInfo, layerIndex);
		}

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (StateEnter != null)
				StateEnter(animator, stateInfo, layerIndex);
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (StateExit != null)
				StateExit(animator, stateInfo, layerIndex);
		}
	}
}
