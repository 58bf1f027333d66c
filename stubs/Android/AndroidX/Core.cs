// Stand-in for AndroidX Core (ActivityCompat, ContextCompat, FileProvider, ViewCompat) and
// AndroidX CardView: permission checks and requests against the stand-in device, content URIs,
// and elevation kept on the view.
using Android.App;
using Android.Content;
using Android.StandIn;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// The user grants nothing new: the activity hears, on the main looper's next turn, the
        /// permissions StandInDevice.GrantedPermissions already holds as granted.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            StandInDevice.RequestPermissions(activity, permissions, requestCode);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// 0 (granted) or -1 (denied), from StandInDevice.GrantedPermissions.
        /// </summary>
        public static int CheckSelfPermission(Context context, string permission)
        {
            return (int)(StandInDevice.GrantedPermissions.Contains(permission)
                ? Android.Content.PM.Permission.Granted
                : Android.Content.PM.Permission.Denied);
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// A content URI for the file under the provider's authority.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetElevation(Android.Views.View view, float elevation)
        {
            view.Elevation = elevation;
        }
    }
}

namespace AndroidX.Core.OS
{
    // Imported by the head, nothing used.
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.CardView.Widget
{
    using Android.Widget;

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }
    }
}
