using System;

namespace Fenratro.VisualScripting
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property)]
	public class InputAttribute : Attribute
	{
		public string Name { get; }

		public InputAttribute(string name)
		{
			Name = name;
		}
	}
}
