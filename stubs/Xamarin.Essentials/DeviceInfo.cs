// Stand-in for Xamarin.Essentials DeviceInfo: the device model and operating system version.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model { get; } = "Stand-in";

        /// <summary>
        /// The operating system's version: that of the machine running the app.
        /// </summary>
        public static string VersionString { get; } = Environment.OSVersion.Version.ToString();
    }
}
