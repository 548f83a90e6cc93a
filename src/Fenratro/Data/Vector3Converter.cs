using System.Globalization;
using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// "x,y,z" &lt;=&gt; Vector3
	/// </summary>
	public class Vector3Converter : ConverterBase
	{
		public override object StringToField(string from)
		{
			var s = from.Trim().TrimStart('(').TrimEnd(')').Split(',');
			return new Vector3(
				float.Parse(s[0], CultureInfo.InvariantCulture),
				float.Parse(s[1], CultureInfo.InvariantCulture),
				float.Parse(s[2], CultureInfo.InvariantCulture));
		}

		public override string FieldToString(object from)
		{
			var v = (Vector3)from;
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", v.x, v.y, v.z);
		}
	}
}
