// Stand-in for Android.App (Mono.Android): Activity with a lifecycle a host drives, Application's
// context, the manifest attributes the head carries, and DeviceAdminReceiver.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        Window _window;
        bool _resumed;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// True when no older activity of the task is still running.
        /// </summary>
        public bool IsTaskRoot => StandInDevice.IsTaskRoot(this);

        public Window Window => _window ?? (_window = new Window(this));

        /// <summary>
        /// Asks for the activity to close; it is destroyed on the main looper's next turn.
        /// </summary>
        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            MainLooper.Post(PerformDestroy);
        }

        public void RunOnUiThread(Action action)
        {
            if (MainLooper.IsMainThread)
            {
                action();
            }
            else
            {
                MainLooper.Post(action);
            }
        }

        /// <summary>
        /// The Back key; by default the activity finishes.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Host side of the lifecycle: creates the activity (OnCreate).
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            StandInDevice.Created(this);
            OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Host side of the lifecycle: brings the activity to the front (OnResume).
        /// </summary>
        public void PerformResume()
        {
            if (_resumed || IsDestroyed)
            {
                return;
            }
            _resumed = true;
            OnResume();
        }

        /// <summary>
        /// Host side of the lifecycle: takes the activity out of the front (OnPause).
        /// </summary>
        public void PerformPause()
        {
            if (!_resumed)
            {
                return;
            }
            _resumed = false;
            OnPause();
        }

        /// <summary>
        /// Host side of the lifecycle: pauses if needed, then destroys (OnDestroy); the activity
        /// below, if any, comes back to the front.
        /// </summary>
        public void PerformDestroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            PerformPause();
            OnDestroy();
            IsDestroyed = true;
            StandInDevice.Destroyed(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }

    public class Application : Context
    {
        static readonly Application Instance = new Application();

        /// <summary>
        /// The application's context.
        /// </summary>
        public static Context Context => Instance;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Resource { get; set; }
    }
}

namespace Android.App.Admin
{
    public class DeviceAdminReceiver : BroadcastReceiver
    {
        public const string ActionDeviceAdminEnabled = "android.app.action.DEVICE_ADMIN_ENABLED";

        const string ActionDeviceAdminDisabled = "android.app.action.DEVICE_ADMIN_DISABLED";

        /// <summary>
        /// Passes the admin broadcasts to OnEnabled and OnDisabled.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == ActionDeviceAdminEnabled)
            {
                OnEnabled(context, intent);
            }
            else if (intent.Action == ActionDeviceAdminDisabled)
            {
                OnDisabled(context, intent);
            }
        }

        public virtual void OnEnabled(Context context, Intent intent)
        {
        }

        public virtual void OnDisabled(Context context, Intent intent)
        {
        }

        public virtual void OnLockTaskModeEntering(Context context, Intent intent, string pkg)
        {
        }

        public virtual void OnLockTaskModeExiting(Context context, Intent intent)
        {
        }
    }
}
