/*
 * Declares marker attributes for serialized fields: lower and upper bounds for floats and ints,
 * each with an inclusive flag, and flags that hide a field or make it read-only in the Inspector.
 * The classes only store their arguments and run no checks, so any effect must come from editor
 * code that reads them.
 */
using UnityEngine;


namespace WeldeRo
{
	public class GreaterThanFloatAttribute : PropertyAttribute
	{
		public float greaterThanFloat;
		public bool inclusive;

		public GreaterThanFloatAttribute(float greaterThanFloat, bool inclusive)
		{
			this.greaterThanFloat = greaterThanFloat;
			this.inclusive = inclusive;
		}
	}

	public class GreaterThanIntAttribute : PropertyAttribute
	{
	    public int greaterThanInteger;
	    public bool inclusive;

	    public GreaterThanIntAttribute(int greaterThanInteger, bool inclusive)
	    {
	        this.greaterThanInteger = greaterThanInteger;
	        this.inclusive = inclusive;
	    }
	}

	/// <summary>
	/// Carries no data, so its presence on a field is the whole signal.
	/// </summary>
	public class InvisibleInInspectorAttribute : PropertyAttribute
	{

		public InvisibleInInspectorAttribute()
		{

		}
	}

	public class LessThanFloatAttribute : PropertyAttribute
	{
		public float lessThanFloat;
		public bool inclusive;

		public LessThanFloatAttribute(float lessThanFloat, bool inclusive)
		{
			this.lessThanFloat = lessThanFloat;
			this.inclusive = inclusive;
		}
	}

	public class LessThanIntAttribute : PropertyAttribute
	{
	    public int lessThanInteger;
	    public bool inclusive;

	    public LessThanIntAttribute(int lessThanInteger, bool inclusive)
	    {
	        this.lessThanInteger = lessThanInteger;
	        this.inclusive = inclusive;
	    }
	}

	public class ReadOnlyInInspectorAttribute : PropertyAttribute
	{

		public ReadOnlyInInspectorAttribute()
		{

		}
	}
}
