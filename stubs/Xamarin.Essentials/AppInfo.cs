// Stand-in for Xamarin.Essentials AppInfo: the app's version, read from the JalreNor assembly
// (or, when that is not loaded, the entry assembly).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// Major.Minor.Build of the app assembly's version, as Android's versionName.
        /// </summary>
        public static string VersionString => AppVersion().ToString(3);

        /// <summary>
        /// Revision of the app assembly's version, as Android's versionCode.
        /// </summary>
        public static string BuildString => AppVersion().Revision.ToString(CultureInfo.InvariantCulture);

        private static Version AppVersion()
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                               .FirstOrDefault(a => a.GetName().Name == "JalreNor")
                           ?? Assembly.GetEntryAssembly();
            return assembly?.GetName().Version ?? new Version(1, 0, 0, 0);
        }
    }
}
