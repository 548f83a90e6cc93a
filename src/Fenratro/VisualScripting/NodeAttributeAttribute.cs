using System;

namespace Fenratro.VisualScripting
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NodeAttributeAttribute : Attribute
	{
		public string Name { get; }

		public NodeAttributeAttribute(string name)
		{
			Name = name;
		}
	}
}
