using System;

namespace Fenratro.VisualScripting
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property)]
	public class OutputAttribute : Attribute
	{
		public string Name { get; }

		public OutputAttribute(string name)
		{
			Name = name;
		}
	}
}
