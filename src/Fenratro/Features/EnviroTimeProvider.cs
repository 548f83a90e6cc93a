namespace Fenratro.Features
{
	/// <summary>
	/// 以 Enviro 天空顯示的遊戲時間
	/// </summary>
	public class EnviroTimeProvider : SkyTimeProvider
	{
		private readonly EnviroSky sky;

		public EnviroTimeProvider(EnviroSky sky)
		{
			this.sky = sky;
		}

		protected override void SetSkyHour(float hour)
		{
			sky.currentHour = hour;
		}
	}
}
