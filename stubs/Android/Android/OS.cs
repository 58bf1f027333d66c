// Stand-in for Android.OS (Mono.Android): battery extras and values, Build over the stand-in
// device, Bundle, the Download folder name, PowerManager, and the uptime clock.
using System.Diagnostics;
using Android.StandIn;

namespace Android.OS
{
    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraPlugged = "plugged";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
    }

    [global::System.Flags]
    public enum BatteryPlugged
    {
        Ac = 1,
        Usb = 2,
        Wireless = 4
    }

    public enum BatteryStatus
    {
        Unknown = 1,
        Charging = 2,
        Discharging = 3,
        NotCharging = 4,
        Full = 5
    }

    public enum BuildVersionCodes
    {
        R = 30
    }

    public static class Build
    {
        public static string Serial => StandInDevice.BuildSerial;

        /// <summary>
        /// Nothing checks permission here, whereas Android's GetSerial throws SecurityException
        /// when the app lacks the right to read the serial.
        /// </summary>
        public static string GetSerial()
        {
            return StandInDevice.Serial;
        }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandInDevice.SdkInt;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";
    }

    [global::System.Flags]
    public enum WakeLockFlags
    {
        ScreenBright = 10,
        AcquireCausesWakeup = 268435456
    }

    /// <summary>
    /// There is no screen to wake or put to sleep: wake locks and sleep only accept the call.
    /// </summary>
    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock();
        }

        public void GoToSleep(long time)
        {
        }

        public sealed class WakeLock : Java.Lang.Object
        {
            internal WakeLock()
            {
            }

            public void Acquire()
            {
            }

            /// <summary>
            /// Releasing a lock that was never acquired does nothing here; Android throws for an
            /// under-locked wake lock.
            /// </summary>
            public void Release()
            {
            }
        }
    }

    public static class SystemClock
    {
        /// <summary>
        /// Counts from this class's first use, not from boot as Android's uptime does.
        /// </summary>
        static readonly Stopwatch Uptime = Stopwatch.StartNew();

        public static long UptimeMillis()
        {
            return Uptime.ElapsedMilliseconds;
        }
    }
}
