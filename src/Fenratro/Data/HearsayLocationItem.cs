using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 傳言可用的地點 (分組)
	/// </summary>
	public class HearsayLocationItem : Item
	{
		public int GroupNumber { get; set; }

		public Area Area { get; set; }

		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 Location { get; set; }
	}
}
