/*
 * Plain data carriers for zone updates: event and presence updates each list the affected zones as
 * ZoneUpdateDto, and event updates add residents and optional progress details. No logic or
 * validation runs here, so lists stay null unless set.
 */
using System.Collections.Generic;
using System;

namespace TrafficServerClientLib.TrafficServer
{
    public class ZoneEventUpdate
    {
        public Guid EventId { get; set; }
        public int EventTypeCode { get; set; }
        public int EventStateCode { get; set; }
        public bool InProgress { get; set; }
        /// <summary>
        /// Nothing enforces DateTimeKind.Utc on this value; the suffix is the only marker of the
        /// expected kind.
        /// </summary>
        public DateTime LastUpdateTimeUtc { get; set; }
        public string DisplayName { get; set; }
        public int Priority { get; set; }

        public List<ZoneUpdateDto> Zones { get; set; }
        public List<ResidentDto> Residents { get; set; }
        public string DeviceName { get; set; }
        public string ControllerName { get; set; }
        public int Severity { get; set; }
        public int EscalationLevel { get; set; }
        /// <summary>
        /// Nullable, so an unset interval stays distinct from TimeSpan.Zero.
        /// </summary>
        public TimeSpan? CyclicNotifications { get; set; }
        public EventInProgressDto InProgressInfo { get; set; }
    }

    public class ZonePresenceUpdate
    {
        public Guid ZoneId { get; set; }
        public bool Present { get; set; }
        public DateTime? PresenceSinceTimeUtc { get; set; }

        public List<ZoneUpdateDto> Zones { get; set; }
    }


    public class ZoneUpdateDto
    {
        public Guid ZoneId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Additional information configured by the care organization as to where the zone is at in the care unit.
        /// </summary>
        public string Information { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Unlike Type, this may be null when no sub-type applies.
        /// </summary>
        public int? SubType { get; set; }
    }


    public class ResidentDto
    {
        public string Name { get; set; }
    }

    public class EventInProgressDto
    {
        public DateTime StartTimeUtc { get; set; }
        /// <summary>
        /// EventProgressType has no member for 0, so a new instance holds a value matching neither
        /// ZonePresence nor EventPresence until set.
        /// </summary>
        public UnityEnums.EventProgressType Type { get; set; }
    }
}
