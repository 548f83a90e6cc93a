/*
 * Game time system that takes its clock from an ITimeProvider given through SetTimeProvider. It
 * raises minute, hour and day events with no parameters, and it holds named TimeTokens that
 * schedule GameActions by day and hour.
 */
using System;

using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Features
{
    public interface ITimeSystem
    {
        DateTime CurrentTime { get; }
        bool IsLock { get; set; }

        bool Enabled { get; set; }

        event Action OnMinute;
        event Action OnHour;
        event Action OnDay;

        /// <summary>
        /// Unlike ITimeProvider.AddHours, this one reports a bool result.
        /// </summary>
        bool AddHours(int hour);

        void SetTime(DateTime t);

        /// <summary>
        /// Register returns a TimeToken, which is later passed to Unregister or found again by name
        /// with GetTimeToken.
        /// </summary>
        TimeToken Register(string Name, GameAction func, int day, int hour);
        void Unregister(TimeToken token);

        void SetTimeTable(EventBasedList<TimeToken> table);
        void ClearTimeTable();

        TimeToken GetTimeToken(string Name);

        void SetTimeProvider(ITimeProvider provider);

        void Update();

        void NpcRegister(string tokenId, int hour, Action Func);

        void NpcUnregister(string id);

        int IsBehaviorTokenExist(string tokenId, int hour);

        bool StopNPCEvent { get; set; }
    }
}
