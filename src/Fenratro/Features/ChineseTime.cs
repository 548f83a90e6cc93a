namespace Fenratro.Features
{
	/// <summary>
	/// 中式時辰與數字
	/// </summary>
	public static class ChineseTime
	{
		private static readonly string[] Hours = { "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥" };
		private static readonly string[] Digits = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };

		/// <summary>
		/// 0~23 時所在的時辰, 子時為 23 時到 1 時
		/// </summary>
		public static string GetHour(int hour)
		{
			return Hours[(hour + 1) / 2 % 12] + "時";
		}

		/// <summary>
		/// 0~99 的中文數字
		/// </summary>
		public static string GetNum(int num)
		{
			if (num < 10)
			{
				return Digits[num];
			}
			int tens = num / 10;
			int ones = num % 10;
			return (tens == 1 ? "" : Digits[tens]) + "十" + (ones == 0 ? "" : Digits[ones]);
		}
	}
}
