// Stand-in for Android.Content (Mono.Android): Context over the stand-in device, Intent and its
// filters, receivers, dialog click arguments, shared preferences' interfaces, permissions and assets.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";

        public const string PowerService = "power";

        static readonly AudioManager Audio = new AudioManager();
        static readonly PowerManager Power = new PowerManager();
        static readonly AssetManager AssetFiles = new AssetManager();
        static readonly ContentResolver Resolver = new ContentResolver();

        public Context ApplicationContext => Android.App.Application.Context;

        public string PackageName => StandInDevice.PackageName;

        public AssetManager Assets => AssetFiles;

        public ContentResolver ContentResolver => Resolver;

        /// <summary>
        /// The app's folder of that type on external storage, created if missing.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = type == null ? StandInDevice.ExternalFilesFolder : Path.Combine(StandInDevice.ExternalFilesFolder, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// Only the sticky battery broadcast is kept: for its filter this returns the battery's
        /// current state; other filters find nothing.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (filter.Action != Intent.ActionBatteryChanged)
            {
                return null;
            }
            return new Intent(Intent.ActionBatteryChanged)
                .PutExtra(BatteryManager.ExtraLevel, StandInDevice.BatteryLevel)
                .PutExtra(BatteryManager.ExtraScale, StandInDevice.BatteryScale)
                .PutExtra(BatteryManager.ExtraStatus, (int)StandInDevice.BatteryStatus)
                .PutExtra(BatteryManager.ExtraPlugged, (int)StandInDevice.BatteryPlugged);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AudioService:
                    return Audio;
                case PowerService:
                    return Power;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Records the intent in StandInDevice.StartedIntents; one naming an activity class is
        /// launched on the main looper's next turn.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            StandInDevice.StartActivity(intent);
        }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTop = 67108864,
        NewTask = 268435456
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// An explicit intent for the class, an activity or receiver of this app.
        /// </summary>
        public Intent(Context packageContext, global::System.Type type)
        {
            ComponentType = type;
        }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        /// <summary>
        /// The MIME type given with the data.
        /// </summary>
        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// The class an explicit intent names (the stand-in's form of the component).
        /// </summary>
        public global::System.Type ComponentType { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// No intent here carries a category: the host launches by class and the head adds none.
        /// </summary>
        public bool HasCategory(string category)
        {
            return false;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int number ? number : defaultValue;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public enum IntentFilterPriority
    {
        HighPriority = 1000
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }

        public string Name { get; set; }

        public string Permission { get; set; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>
        /// The button (-1 positive, -2 negative) or the index of the item clicked.
        /// </summary>
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        /// <summary>
        /// Opens a file under StandInDevice.AssetsFolder.
        /// </summary>
        public System.IO.Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(StandInDevice.AssetsFolder, fileName));
        }
    }
}
