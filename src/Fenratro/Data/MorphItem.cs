namespace Fenratro.Data
{
	/// <summary>
	/// 臉部變形
	/// </summary>
	public class MorphItem : Item
	{
		public string Desc { get; set; }

		public string MorphCodeDes { get; set; }

		public MorphItem Clone()
		{
			return (MorphItem)MemberwiseClone();
		}
	}
}
