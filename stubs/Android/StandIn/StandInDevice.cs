// Stand-in for the Android device and its system services' state: package and folders, build
// values, battery, system settings, permissions, volume, the commands run, and the activities,
// dialogs and media players that are live. A host or test sets the state; the Android
// stand-in reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Android.StandIn
{
    public static class StandInDevice
    {
        static readonly object Gate = new object();
        static readonly List<Activity> LiveActivities = new List<Activity>();
        static readonly List<AlertDialog> ShowingDialogs = new List<AlertDialog>();
        static readonly List<MediaPlayer> LivePlayers = new List<MediaPlayer>();

        public static string PackageName { get; set; } = "no.veltelio.panel";

        /// <summary>
        /// Root of the device's storage: $ANDROID_STANDIN_DATA, else LocalApplicationData/Android.StandIn.
        /// </summary>
        public static string DataFolder { get; set; } =
            global::System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA") is string folder && folder.Length > 0
                ? folder
                : Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.LocalApplicationData), "Android.StandIn");

        /// <summary>
        /// The app's private folder (/data/data/package): shared_prefs and files.
        /// </summary>
        public static string AppDataFolder => Path.Combine(DataFolder, "data", PackageName);

        /// <summary>
        /// The app's folder on external storage (Android/data/package/files).
        /// </summary>
        public static string ExternalFilesFolder => Path.Combine(DataFolder, "storage", "Android", "data", PackageName, "files");

        /// <summary>
        /// Where the app's bundled assets are read from.
        /// </summary>
        public static string AssetsFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

        public static int SdkInt { get; set; } = (int)BuildVersionCodes.R;

        /// <summary>
        /// Build.SERIAL, which Android 8 and later report as "unknown".
        /// </summary>
        public static string BuildSerial { get; set; } = "unknown";

        /// <summary>
        /// The serial Build.getSerial() reports to an app holding READ_PHONE_STATE.
        /// </summary>
        public static string Serial { get; set; } = "STANDIN0001";

        /// <summary>
        /// The default Java locale, as Locale.toString() gives it.
        /// </summary>
        public static string Locale { get; set; } = "en_US";

        public static int ScreenWidthPixels { get; set; } = 1280;

        public static int ScreenHeightPixels { get; set; } = 800;

        public static double ScreenDensity { get; set; } = 1;

        public static int BatteryLevel { get; set; } = 100;

        public static int BatteryScale { get; set; } = 100;

        public static BatteryStatus BatteryStatus { get; set; } = BatteryStatus.Full;

        /// <summary>
        /// The power source plugged in; 0 is on battery.
        /// </summary>
        public static BatteryPlugged BatteryPlugged { get; set; } = BatteryPlugged.Ac;

        /// <summary>
        /// Settings.System values by name.
        /// </summary>
        public static Dictionary<string, int> SystemSettings { get; } = new Dictionary<string, int>
        {
            ["screen_brightness"] = 128,
            ["screen_brightness_mode"] = 0
        };

        /// <summary>
        /// Whether the user has let the app modify system settings (Settings.System.canWrite).
        /// </summary>
        public static bool CanWriteSettings { get; set; }

        /// <summary>
        /// Runtime permissions the app holds.
        /// </summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>
        /// Every intent passed to StartActivity, in order.
        /// </summary>
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        /// <summary>
        /// Every command line passed to Runtime.exec, in order, whether or not its program ran.
        /// </summary>
        public static List<string[]> ExecutedCommands { get; } = new List<string[]>();

        public static int MusicVolume { get; set; } = 8;

        public static int MusicMaxVolume { get; set; } = 15;

        /// <summary>
        /// Activities created and not yet destroyed, oldest first.
        /// </summary>
        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Gate)
                {
                    return LiveActivities.ToList();
                }
            }
        }

        /// <summary>
        /// The newest activity that is not finishing, the one on screen.
        /// </summary>
        public static Activity TopActivity
        {
            get
            {
                lock (Gate)
                {
                    return LiveActivities.LastOrDefault(a => !a.IsFinishing);
                }
            }
        }

        /// <summary>
        /// Dialogs on screen, oldest first.
        /// </summary>
        public static IReadOnlyList<AlertDialog> Dialogs
        {
            get
            {
                lock (Gate)
                {
                    return ShowingDialogs.ToList();
                }
            }
        }

        /// <summary>
        /// Media players created and not yet released.
        /// </summary>
        public static IReadOnlyList<MediaPlayer> MediaPlayers
        {
            get
            {
                lock (Gate)
                {
                    return LivePlayers.ToList();
                }
            }
        }

        /// <summary>
        /// Starts the activity an explicit intent names, as the system does: the activity on top
        /// pauses, with ClearTop the running instances of that class finish, then the new one is
        /// created and, unless it finished itself, resumed. Call it on the main thread.
        /// </summary>
        public static Activity Launch(Intent intent, Bundle savedInstanceState = null)
        {
            if (intent.ComponentType == null)
            {
                throw new ArgumentException("The intent names no activity class.", nameof(intent));
            }
            TopActivity?.PerformPause();
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                foreach (var running in Activities.Where(a => a.GetType() == intent.ComponentType && !a.IsFinishing))
                {
                    running.Finish();
                }
            }
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.PerformCreate(savedInstanceState);
            if (!activity.IsFinishing)
            {
                activity.PerformResume();
            }
            return activity;
        }

        internal static void StartActivity(Intent intent)
        {
            lock (Gate)
            {
                StartedIntents.Add(intent);
            }
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                MainLooper.Post(() => Launch(intent));
            }
        }

        internal static void Executed(string[] command)
        {
            lock (Gate)
            {
                ExecutedCommands.Add(command);
            }
        }

        internal static bool IsTaskRoot(Activity activity)
        {
            lock (Gate)
            {
                return LiveActivities.FirstOrDefault(a => !a.IsFinishing || a == activity) == activity;
            }
        }

        internal static void Created(Activity activity)
        {
            lock (Gate)
            {
                LiveActivities.Add(activity);
            }
        }

        internal static void Destroyed(Activity activity)
        {
            lock (Gate)
            {
                LiveActivities.Remove(activity);
            }
            TopActivity?.PerformResume();
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions
                .Select(p => GrantedPermissions.Contains(p) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied)
                .ToArray();
            MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal static void DialogShown(AlertDialog dialog, bool showing)
        {
            lock (Gate)
            {
                ShowingDialogs.Remove(dialog);
                if (showing)
                {
                    ShowingDialogs.Add(dialog);
                }
            }
        }

        internal static void PlayerLive(MediaPlayer player, bool live)
        {
            lock (Gate)
            {
                LivePlayers.Remove(player);
                if (live)
                {
                    LivePlayers.Add(player);
                }
            }
        }
    }
}
