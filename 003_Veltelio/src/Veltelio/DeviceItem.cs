/*
 * Holds one device's display data; names, zone and zone level are freely settable, while type,
 * battery, serial, tech and contact time have internal setters, so only code in this assembly
 * fills them.
 */
using Veltelio.UnityWebService.Client;
using System;

namespace Veltelio
{
    public class DeviceItem
    {
        public bool IsCombined { get; set; } = false;

        public int ZoneLevel { get; set; }

        public string DeviceName { get; set; }

        public string ZoneName { get; set; }

        public Zone Zone { get; set; } = null;

        public DeviceType DeviceType { get; internal set; }

        public int? BatteryPercent { get; internal set; }

        /// <summary>
        /// Stored apart from LastContactTimeUtc, so setting one never updates the other.
        /// </summary>
        public string LastContactTimeUtcFormatted { get; internal set; }

        public string Serial { get; internal set; }

        public DeviceTech Tech { get; internal set; }

        public DateTime? LastContactTimeUtc { get; internal set; }
    }
}
