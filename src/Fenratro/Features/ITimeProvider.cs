/*
 * Game clock source that raises minute, hour and day events with an int. It exposes the current
 * time and the day length in minutes, and advances through Update or AddHours.
 */
using System;

namespace Fenratro.Features
{
    public interface ITimeProvider
    {
        event Action<int> MinuteChange;
        event Action<int> HourChange;
        event Action<int> DayChange;

        DateTime CurrentTime { get; set; }
        float DayLengthInMinutes { get; set; }

        int Minute { get; }
        int Hour { get; }
        int Day { get; }

        bool Enabled { get; set; }

        void AddHours(int hour);

        void Update();
    }
}
