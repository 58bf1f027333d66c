/*
 * Supplies device identifiers. One is a per-install random ID, kept in the default shared
 * preferences and cached in a static field. The other is the hardware serial, read directly or,
 * when blank, through a permission-checked API.
 */
using Android;
using Android.Content;
using Android.OS;
using Android.Preferences;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.OS;
using Xamarin.Forms;
using Context = Android.App.Application;

namespace JalreNor.Droid
{
    public class DeviceDetailsImplementation : IDeviceDetails
    {
        static string _id;

        static readonly string _uuidPreferenceKey = "veltelio_uuid_randomuuid";

        static readonly string[] PhoneStatePermissions =
        {
            Manifest.Permission.ReadPhoneState
        };

        /// <summary>
        /// The first call reads the stored ID. If none is stored, it creates a GUID and saves it,
        /// so later calls and later launches return the same value.
        /// </summary>
        public string DeviceId()
        {
            if (_id != null)
                return _id;

            var preferences = PreferenceManager.GetDefaultSharedPreferences(Context.Context);

            _id = preferences.GetString(_uuidPreferenceKey, string.Empty);
            if (string.IsNullOrEmpty(_id))
            {
                _id = System.Guid.NewGuid().ToString();

                var preferencesEditor = preferences.Edit();
                preferencesEditor.PutString(_uuidPreferenceKey, _id);
                preferencesEditor.Apply();
            }

            return _id;
        }

        public string Build()
        {
            var serial = Android.OS.Build.Serial;
            // An empty serial, or "unknown" in any letter case, triggers the fallback.
            // IsPermissionsGranted asks for phone-state access when it is missing and returns
            // false, so that call returns the original serial.
            if (string.IsNullOrEmpty(serial) || serial.ToUpper() == "UNKNOWN")
            {
                try
                {
                    if (NativeServiceImplementation.IsPermissionsGranted(PhoneStatePermissions))
                        serial = Android.OS.Build.GetSerial();
                }
                catch (System.Exception ex)
                {
                    Android.Util.Log.Debug("DEVICEID", $"{ex}");
                }
            }

            return serial;
        }
    }
}
