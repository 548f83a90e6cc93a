using System;

namespace Fenratro.Flow
{
	[AttributeUsage(AttributeTargets.Class)]
	public class EventNodeAttribute : Attribute
	{
		public string Name { get; }

		public EventNodeAttribute(string name)
		{
			Name = name;
		}
	}
}
