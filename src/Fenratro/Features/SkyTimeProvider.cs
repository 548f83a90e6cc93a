using System;

namespace Fenratro.Features
{
	/// <summary>
	/// 依一天的長度推進遊戲時間, 每過一分、一時、一天各通知一次, 並把時間交給天空
	/// </summary>
	public abstract class SkyTimeProvider : ITimeProvider
	{
		public event Action<int> MinuteChange;
		public event Action<int> HourChange;
		public event Action<int> DayChange;

		private DateTime currentTime;

		public DateTime CurrentTime
		{
			get => currentTime;
			set
			{
				currentTime = value;
				SetSkyHour((float)currentTime.TimeOfDay.TotalHours);
			}
		}

		public float DayLengthInMinutes { get; set; }

		public int Minute => currentTime.Minute;

		public int Hour => currentTime.Hour;

		public int Day => currentTime.Day;

		public bool Enabled { get; set; }

		public void AddHours(int hour)
		{
			Advance(currentTime.AddHours(hour));
		}

		public void Update()
		{
			if (!Enabled || DayLengthInMinutes <= 0)
			{
				return;
			}
			Advance(currentTime.AddDays(UnityEngine.Time.deltaTime / (DayLengthInMinutes * 60f)));
		}

		protected abstract void SetSkyHour(float hour);

		private void Advance(DateTime target)
		{
			var next = currentTime.Date.AddHours(currentTime.Hour).AddMinutes(currentTime.Minute + 1);
			while (next <= target)
			{
				CurrentTime = next;
				MinuteChange?.Invoke(Minute);
				if (Minute == 0)
				{
					HourChange?.Invoke(Hour);
					if (Hour == 0)
					{
						DayChange?.Invoke(Day);
					}
				}
				next = next.AddMinutes(1);
			}
			CurrentTime = target;
		}
	}
}
