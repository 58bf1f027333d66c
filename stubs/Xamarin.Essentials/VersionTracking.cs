// Stand-in for Xamarin.Essentials VersionTracking: the build the app runs now.
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentBuild => AppInfo.BuildString;
    }
}
