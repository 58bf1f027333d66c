/*
 * Holds shared string keys, log file names, a display date format and timing constants in seconds,
 * minutes or hours, all compile-time constants inlined at each use.
 */
namespace JalreNor
{
    public static class Consts
    {
        public const string ClientIdentifierSelf = "self";
        public const string WallPanelG2 = "WallPanelG2";

        public const string DeviceLogFileName = "PanelDevice.log";
        public const string FatalLogFileName = "Fatal.log";

        public const string STATE = "STATE";
        public const string EMERGENCY = "EMERGENCY";

        /// <summary>
        /// Day/month then 24-hour time with no year, e.g. 05/03 14:07:09.
        /// </summary>
        public const string DateTimeFormat = "dd/MM HH:mm:ss";

        public const string LogDebugEnabled = "log_debug_enabled";
        public const string DeviceIdMac = "deviceid_mac";
        public const string DeviceIdIpAddress = "deviceid_ipaddress";

        public const int SliderVisibilityDelaySec = 15;
        public const int SoftwareUpdatePollingDelayMin = 30;
        public const int ServerStatusReportDelayMin = 10;
        public const int ProfileErrorIndicationDelayMin = 10;
        public const int MessageToastDismissSec = 30;

        /// <summary>
        /// Added to the 3-hour base, the additional-interval bounds of -1.5 and +1.5 hours span 1.5
        /// to 4.5 hours.
        /// </summary>
        public const double DeviceConfigCheckIntervalHours = 3;
        public const double DeviceConfigCheckMinAdditionalIntervalHours = -1.5;
        public const double DeviceConfigCheckMaxAdditionalIntervalHours = 1.5;

    }
}
