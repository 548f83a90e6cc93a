using System;

namespace Fenratro.Data
{
	[AttributeUsage(AttributeTargets.Class)]
	public class Hidden : Attribute
	{
	}
}
