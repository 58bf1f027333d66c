/*
 * Carries the settings of an alarm event: an optional device, its zone, an enabled flag, the alarm
 * type, an activation delay and a list of weekly timer windows. Each TimerParameters window covers
 * the days in Days from FromInclusive up to but not including ToNotInclusive, together with the
 * zones and device sets it applies to.
 */
using Veltelio.UnityWebService.Client;
using System;
using System.Collections.Generic;

namespace Veltelio
{
    public class EventParameters
    {
        public EventParameters(
            Guid? deviceId,
            Guid zoneId,
            bool enabled,
            AlarmTypeCodes alarmType,
            TimeSpan activationDelay,
            IEnumerable<TimerParameters> timerParameters)
        {
            DeviceId = deviceId;
            ZoneId = zoneId;
            Enabled = enabled;
            AlarmType = alarmType;
            ActivationDelay = activationDelay;
            TimerParameters = timerParameters;
        }

        public Guid? DeviceId { get; set; }

        public Guid ZoneId { get; set; }

        public bool Enabled { get; set; }

        public AlarmTypeCodes AlarmType { get; set; }

        public TimeSpan ActivationDelay { get; set; }

        public IEnumerable<TimerParameters> TimerParameters { get; set; }
    }

    public struct TimerParameters
    {
        public TimerParameters(
            WeekDays days,
            TimeSpan fromInclusive,
            TimeSpan toNotInclusive,
            IEnumerable<Guid> zones,
            List<Guid>[] deviceSets)
        {
            Days = days;
            FromInclusive = fromInclusive;
            ToNotInclusive = toNotInclusive;
            Zones = zones;
            DeviceSets = deviceSets;

            // An end time given as :59:59 is pushed forward one second so that the exclusive bound
            // still covers that last second. For example, 07:59:59 becomes 08:00:00, and 23:59:59
            // becomes a span of 24 hours (1.00:00:00) rather than wrapping to zero.
            if (toNotInclusive.Minutes == 59 && toNotInclusive.Seconds == 59)
            {
                ToNotInclusive = ToNotInclusive.Add(TimeSpan.FromSeconds(1));
            }
        }

        public WeekDays Days { get; set; }

        public TimeSpan FromInclusive { get; set; }

        public TimeSpan ToNotInclusive { get; set; }

        public IEnumerable<Guid> Zones { get; set; }
        
        public List<Guid>[] DeviceSets { get; set; }
    }
}
