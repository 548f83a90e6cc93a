using System;

namespace Fenratro.Flow
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InputFieldAttribute : Attribute
	{
		public string Name { get; }

		public bool Required { get; }

		public string[] Options { get; }

		public InputFieldAttribute(string name, bool required = false, string[] options = null)
		{
			Name = name;
			Required = required;
			Options = options;
		}
	}
}
