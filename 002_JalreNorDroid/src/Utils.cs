using Android.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace JalreNor.Droid
{
    public static class Utils
    {
        /// <summary>
        /// Shows the dialog over the activity, unless the activity is going away.
        /// </summary>
        public static void ShowDialog(Activity activity, AlertDialog dialog)
        {
            if (activity.IsFinishing || activity.IsDestroyed)
            {
                return;
            }
            dialog.Show();
        }
    }
}
