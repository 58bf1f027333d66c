// Stand-in for Microsoft.AppCenter (with its Analytics and Crashes services): starting App Center
// records and sends nothing anywhere.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// The analytics service, named only as a type passed to <see cref="AppCenter.Start"/>.
    /// </summary>
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The crash-report service, named only as a type passed to <see cref="AppCenter.Start"/>.
    /// </summary>
    public static class Crashes
    {
    }
}
