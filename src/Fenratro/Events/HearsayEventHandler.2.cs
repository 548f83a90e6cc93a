using Fenratro.Data;

namespace Fenratro.Events
{
	public partial class HearsayEventHandler
	{
		/// <summary>
		/// 早上 8 點與晚上 8 點觸發傳言
		/// </summary>
		private void Time_OnHour()
		{
			switch (timeManager.CurrentTime.Hour)
			{
				case 8:
					router.Send(new HearsayEventArgs { Type = HearsayTriggerType.OnMorning });
					break;
				case 20:
					router.Send(new HearsayEventArgs { Type = HearsayTriggerType.OnNight });
					break;
			}
		}
	}
}
