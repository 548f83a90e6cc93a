using System;

namespace Fenratro
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ArgumentAttribute : Attribute
	{
		public string Name { get; }

		public ArgumentAttribute(string name)
		{
			Name = name;
		}
	}
}
