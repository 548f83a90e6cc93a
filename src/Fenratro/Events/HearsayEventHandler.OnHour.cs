using Fenratro.Data;
using Fenratro.Flow;

namespace Fenratro.Events
{
	public partial class HearsayEventHandler
	{
		/// <summary>
		/// 早上 8 點 (0.5) 與晚上 8 點 (1) 結束到期的傳言, 再觸發新的傳言
		/// </summary>
		private void Time_OnHour()
		{
			float time;
			switch (timeManager.CurrentTime.Hour)
			{
				case 8:
					time = 0.5f;
					break;
				case 20:
					time = 1f;
					break;
				default:
					return;
			}
			int day = playData.DaysFromBeginning;
			foreach (var detail in hearsayData.InprogressHearsay.FindAll(d => d.FinishedDay < day || d.FinishedDay == day && d.FinishedTime <= time))
			{
				new StopHearsayAction { hearsayId = detail.EventId }.GetValue();
			}
			router.Send(new HearsayEventArgs { Type = time < 1f ? HearsayTriggerType.OnMorning : HearsayTriggerType.OnNight });
		}
	}
}
