/*
 * Relaunches MainActivity after the device finishes booting or after this package is updated.
 */
using Android.App;
using Android.Content;

namespace JalreNor.Droid
{
    [BroadcastReceiver (Exported = false)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionMyPackageReplaced }, Priority = (int)IntentFilterPriority.HighPriority)]
    public class BootReceiver : BroadcastReceiver
    {
        public override void OnReceive (Context context, Intent intent)
        {
            Intent mainActivityIntent = new Intent (context, typeof (MainActivity));
            // NewTask is required to start an activity from a receiver context, and ClearTop
            // closes any activities stacked above an existing MainActivity.
            mainActivityIntent.AddFlags (ActivityFlags.NewTask | ActivityFlags.ClearTop);
            context.StartActivity (mainActivityIntent);
        }
    }
}
