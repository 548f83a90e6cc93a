/*
 * Base for timed animation events. time is the loop position that fires the node, and subclasses
 * act by overriding Execute.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Animation
{
	public abstract class AnimatorEventNode : Component, IExecutable
	{
		protected GUIStyle ffg;
        protected GUIStyle Normal;
        protected GUIStyle Selected;

		public float time;

		public AnimatorEventNode()
		{
			this.rect.width = 13f;
			this.rect.height = 30f;
		}

		public virtual void Execute()
		{

		}

		public virtual void Execute(GameObject parent)
		{

		}
	}
}
