// Stand-in for Xamarin.Essentials DeviceInfo: the device model and operating system version, held
// as plain static state that a host may set.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model { get; set; } = "Stand-in";

        /// <summary>
        /// The operating system's version; by default that of the machine running the app.
        /// </summary>
        public static string VersionString { get; set; } = Environment.OSVersion.Version.ToString();
    }
}
