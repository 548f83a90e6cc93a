using System;

namespace Fenratro.Utility
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ButtonAttribute : Attribute
	{
		public string Name { get; }

		public ButtonAttribute()
		{
		}

		public ButtonAttribute(string name)
		{
			Name = name;
		}
	}
}
