/*
 * Base with an editor rect that JSON skips, plus x and y. Clone makes a shallow copy.
 */
using System;
using UnityEngine;

namespace Fenratro.Animation
{
	public abstract class Component : ICloneable
	{
		[Newtonsoft.Json.JsonIgnore]
		public Rect rect;
		public float x;
		public float y;

		#region ICloneable implementation

		public object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}
}
