// Stand-in for Android.Provider.Settings (Mono.Android): Settings.System values and the
// write-permission check, held by the stand-in device.
using Android.Content;
using Android.StandIn;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS";

        public static class System
        {
            public const string ScreenBrightness = "screen_brightness";
            public const string ScreenBrightnessMode = "screen_brightness_mode";

            public static bool CanWrite(Context context)
            {
                return StandInDevice.CanWriteSettings;
            }

            /// <summary>
            /// A setting with no value throws, as Android's SettingNotFoundException.
            /// </summary>
            public static int GetInt(ContentResolver cr, string name)
            {
                lock (StandInDevice.SystemSettings)
                {
                    if (!StandInDevice.SystemSettings.TryGetValue(name, out int value))
                    {
                        throw new Java.Lang.Exception("Setting not found: " + name);
                    }
                    return value;
                }
            }

            /// <summary>
            /// Nothing checks CanWriteSettings here; Android throws SecurityException when the app
            /// may not write system settings.
            /// </summary>
            public static bool PutInt(ContentResolver cr, string name, int value)
            {
                lock (StandInDevice.SystemSettings)
                {
                    StandInDevice.SystemSettings[name] = value;
                }
                return true;
            }
        }
    }
}
