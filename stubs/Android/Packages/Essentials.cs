// Stand-in for Xamarin.Essentials' Platform, Android part (Init, OnRequestPermissionsResult).
// The stand-in Essentials asks for no permissions and needs no activity, so both only accept the
// call.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
