// Stand-in for Android.Manifest (permission names) and Android.Resource (Mono.Android), and
// markers for the Android namespaces the head imports without using anything from them.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string WriteSettings = "android.permission.WRITE_SETTINGS";
        }
    }

    // Android's own resource ids; the head only names the class (alias R).
    public static class Resource
    {
    }
}

namespace Android.Gestures
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Graphics
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Graphics.Drawables
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Hardware
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Telephony
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Text.Method
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Text.Style
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Views.Animations
{
    internal static class NamespaceMarker
    {
    }
}
