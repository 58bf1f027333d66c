/*
 * Supplies paths for the shared code, chiefly the app's external Downloads folder, resolved
 * through the Android application context.
 */
using Android.App;
using Android.OS;

namespace JalreNor.Droid
{
    public class BaseUrlImplementation : IBaseUrl
    {
        public string DownloadDirectory()
        {
            var path = Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads);
            return path.AbsolutePath;
        }

        public string Get()
        {
            return "";
        }
    }
}
