/*
 * Declares a device-admin receiver tied to the device_admin XML resource, which only a sender
 * holding BIND_DEVICE_ADMIN may reach. Enabling defers to the base class, while lock-task entry,
 * lock-task exit and disabling are received with empty handlers.
 */
using Android.App;
using Android.App.Admin;
using Android.Content;

namespace JalreNor.Droid
{
    [BroadcastReceiver (Permission = "android.permission.BIND_DEVICE_ADMIN", Exported = false, Name = "no.veltelio.panel.AdminReceiver")]
    [MetaData ("android.app.device_admin", Resource = "@xml/device_admin")]
    [IntentFilter (new string[] { DeviceAdminReceiver.ActionDeviceAdminEnabled, Intent.ActionMain })]
    public class AdminReceiver : DeviceAdminReceiver
    {
        public override void OnEnabled (Context context, Intent intent)
        {
            base.OnEnabled (context, intent);
        }
        public override void OnLockTaskModeEntering (Context context, Intent intent, string pkg)
        {
        }

        public override void OnLockTaskModeExiting (Context context, Intent intent)
        {
        }

        public override void OnDisabled (Context context, Intent intent)
        {
        }
    }
}
