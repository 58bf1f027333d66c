/*
 * Hosts the Xamarin.Forms app as an Android home-screen activity kept in immersive full screen.
 * OnCreate first drops a duplicate launcher start. It then finishes any earlier live instance held
 * in the static _singleton before claiming that field. Next it initialises the UI libraries,
 * Essentials and Forms, and loads App with the Android services from AddServices. Back presses do
 * nothing.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Content.PM;
using Android.Runtime;
using Android.App;
using AndroidX.AppCompat.App;
using FFImageLoading.Forms.Platform;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Acr.UserDialogs;

namespace JalreNor.Droid
{
    [IntentFilter(new[]
    {
        "android.intent.action.MAIN"
    }, Categories = new[] {
        "android.intent.category.HOME",
        "android.intent.category.DEFAULT"
    })]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Holds the most recently created instance, so the next OnCreate can finish the older one.
        internal static MainActivity _singleton;
        Android.Views.View _decorView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // When this activity is not the task root and came from a launcher MAIN intent,
            // another task already hosts the app, so this copy finishes before any setup.
            if (!IsTaskRoot)
            {
                Android.Content.Intent intent = base.Intent;
                if (intent.HasCategory(Intent.CategoryLauncher) && Intent.ActionMain.Equals(intent.Action))
                {
                    BackLog.AddBackLogDebug("Finish previous app from Intent");
                    base.Finish();
                    return;
                }
            }
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // A previous instance that is still alive is unsubscribed from App.Client and
            // finished, which leaves one activity driving the app.
            if (!IsFinishingOrDestroyed(_singleton))
            {
                BackLog.AddBackLogDebug("Finish previous app from IsFinishingOrDestroyed");
                App.Client?.Unsubscribe();
                _singleton?.Finish();
            }
            
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;
            _singleton = this;

            base.OnCreate(savedInstanceState);

            SetSystemVisibilityOff();

            UserDialogs.Init(this);

            global::FFImageLoading.ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration()
            {
                VerboseLogging = true
            });

            CachedImageRenderer.Init(enableFastRenderer: true);

            Forms.SetFlags(new string[] { 
                "Brush_Experimental", 
            }); 

            // Essentials and Forms must be initialised before LoadApplication builds App.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            // App.Init is given AddServices as a callback to register the platform
            // implementations.
            LoadApplication(App.Init(AddServices));

            AppDomain.CurrentDomain.UnhandledException += LoggingManager.CurrentDomainOnUnhandledException;
        }

        private static void AddServices(IServiceCollection services)
        {
            // Singletons share one instance for the app's lifetime, while the yes/no dialog below
            // is transient, so each resolve gets a new one.
            services.AddSingleton<ILocalize, LocalizeImplementation>();
            services.AddSingleton<IBattery, BatteryImplementation>();
            services.AddSingleton<IMedia, MediaImplementation>();
            services.AddSingleton<IDeviceDetails, DeviceDetailsImplementation>();
            services.AddSingleton<INativeService, NativeServiceImplementation>();
            services.AddSingleton<IAssetStream, AssetStreamImplementation>();
            services.AddSingleton<IBaseUrl, BaseUrlImplementation>();

            services.AddTransient<IYesNoDialog, YesNoDialog>();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials receives the result first so that its own pending permission requests can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void SetSystemVisibilityOff()
        {
            _decorView = Window.DecorView;

            // New flags are OR-ed onto the current value, so flags already set stay set;
            // ImmersiveSticky lets bars that the user swipes in hide again by themselves.
            var systemUiVisibility = (int)_decorView.SystemUiVisibility;
            systemUiVisibility |= (int)SystemUiFlags.Fullscreen;
            systemUiVisibility |= (int)SystemUiFlags.HideNavigation;
            systemUiVisibility |= (int)SystemUiFlags.Immersive;
            systemUiVisibility |= (int)SystemUiFlags.ImmersiveSticky;

            _decorView.SystemUiVisibility = (StatusBarVisibility)systemUiVisibility;
        }

        public static bool IsFinishingOrDestroyed(Activity activity)
        {
            if (activity == null)
            {
                return true;
            }

            if (activity.IsFinishing)
            {
                return true;
            }

            // IsDestroyed exists only from API 17, so below that level only a null activity or
            // IsFinishing counts.
            if ((int)Build.VERSION.SdkInt >= 17 && activity.IsDestroyed)
            {
                return true;
            }

            return false;
        }

        // The override is empty, so pressing Back never leaves or closes the activity.
        public override void OnBackPressed()
        {
            
        }

    }
}
