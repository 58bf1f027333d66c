/*
 * Optional details for triggering an alarm. Most fields are nullable, so unset values stay null. A
 * position, when one is supplied, has non-nullable latitude and longitude that default to 0.
 */
using System;

namespace Veltelio {
    public class TriggerAlarmData {
        public double? TriggerValue { get; set; }

        public Guid? TriggerZoneId { get; set; }

        public string TriggerZoneName { get; set; }

        public TriggerAlarmDataGpsCoordinates TriggerPosition { get; set; }

        public Guid? TriggerDeviceId { get; set; }

        public EventResponibility EventResponsibility { get; set; }

        public Guid? EventIdProposal { get; set; }
    }

    public class TriggerAlarmDataGpsCoordinates {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
