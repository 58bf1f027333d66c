/*
 * Wraps an AlarmEntryDto with a flag telling whether it is an alert, and derives display values
 * from the wrapped entry; the implicit conversion lets the wrapper be passed wherever the DTO
 * itself is expected.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Timers;
using System.Xml.Serialization;
using Veltelio.UnityWebService.Client;
using Client = Veltelio.UnityWebService.Client;
using static System.String;

namespace Veltelio
{
    public struct HealthcareAlarmOrAlert
    {
        public Client.AlarmEntryDto AlarmOrAlert;

        public bool IsAlert;

        public HealthcareAlarmOrAlert(Client.AlarmEntryDto alarmOrAlert, bool isAlert)
        {
            AlarmOrAlert = alarmOrAlert;

            IsAlert = isAlert;
        }

        public static implicit operator Client.AlarmEntryDto(HealthcareAlarmOrAlert a) => a.AlarmOrAlert;

        /// <summary>
        /// True only for the Present, Assistance and EmergencyCall state codes.
        /// </summary>
        public bool IsSpecialPatientSignalAlarm => AlarmOrAlert.StateCode is Client.AlarmStateCodes.Present || AlarmOrAlert.StateCode is Client.AlarmStateCodes.Assistance || AlarmOrAlert.StateCode is Client.AlarmStateCodes.EmergencyCall;

        /// <summary>
        /// Both checks guard against a null collection, so a missing list and an empty list both
        /// count as having none.
        /// </summary>
        public bool IsHasResidents => AlarmOrAlert.ResidentsInfo is object && AlarmOrAlert.ResidentsInfo.Any();

        public bool IsHasUsers => AlarmOrAlert.Users is object && AlarmOrAlert.Users.Any();

        /// <summary>
        /// Falls back in order: first user's name, then the joined resident names, then the zone
        /// information; with no users and residents A and B the result is "A, B", and a first user
        /// with a null name also falls through.
        /// </summary>
        public string DefaultUserName(AlarmZones zones) => AlarmOrAlert.Users?.FirstOrDefault()?.Name ?? ResidentsInfoNames ?? zones.Zone.Information;

        /// <summary>
        /// Returns null rather than an empty string for a null or empty list, which lets the
        /// fallback chain in DefaultUserName continue.
        /// </summary>
        public string ResidentsInfoNames => AlarmOrAlert.ResidentsInfo?.Any() == true ? Join(", ", AlarmOrAlert.ResidentsInfo.Select(ri => ri.Name)) : null;

        /// <summary>
        /// A DeviceName that is null, empty or only whitespace yields ControllerName instead.
        /// </summary>
        public string DeviceOrControllerName => IsNullOrWhiteSpace(AlarmOrAlert.DeviceName) ? AlarmOrAlert.ControllerName : AlarmOrAlert.DeviceName;
    }
}
