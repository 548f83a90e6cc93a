namespace Fenratro.Data
{
	/// <summary>
	/// 鍛造: 某品級的傷害範圍
	/// </summary>
	public class HurtRang
	{
		public InventoryLevel Level { get; set; }

		/// <summary>
		/// 浮動百分比
		/// </summary>
		public int FloatRate { get; set; }

		public (int Min, int Max) HurtRange { get; set; }
	}
}
