// Stand-in for Java.Util.Locale (Mono.Android): the default locale the device is set to, and a
// marker for the Java.Interop namespace the head imports.
using Android.StandIn;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly string _name;

        Locale(string name)
        {
            _name = name;
        }

        public static Locale Default => new Locale(StandInDevice.Locale);

        public override string ToString()
        {
            return _name;
        }
    }
}

namespace Java.Interop
{
    // Imported by the head, nothing used.
    internal static class NamespaceMarker
    {
    }
}
