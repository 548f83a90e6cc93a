namespace Fenratro.Features
{
	/// <summary>
	/// 以 Time of Day 天空顯示的遊戲時間
	/// </summary>
	public class TODTimeProvider : SkyTimeProvider
	{
		private readonly TOD_Sky sky;

		public TODTimeProvider(TOD_Sky sky)
		{
			this.sky = sky;
		}

		protected override void SetSkyHour(float hour)
		{
			sky.Cycle.Hour = hour;
		}
	}
}
