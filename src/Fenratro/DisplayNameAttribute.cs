using System;

namespace Fenratro
{
	[AttributeUsage(AttributeTargets.All)]
	public class DisplayNameAttribute : Attribute
	{
		public string DisplayName { get; }

		public DisplayNameAttribute(string displayName)
		{
			DisplayName = displayName;
		}
	}
}
