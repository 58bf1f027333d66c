/*
 * Gives the shared code access to Android system features: screen brightness settings, runtime
 * permission checks, APK installation, screen wake and sleep, shell commands and quitting the app.
 * Most calls go through the application context or the static main activity instance. The
 * permission helpers are static and also used by other classes. They start the system request or
 * settings screen and report false at once, so callers must try again after the user answers.
 */
using System;
using Android;
using Android.Content;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System.Threading.Tasks;
using Android.Net;
using JalreNor.Droid;
using Android.Util;
using Java.IO;
using Java.Lang;
using System.IO;

namespace JalreNor.Droid
{
    public class NativeServiceImplementation : INativeService
    {
        static readonly string[] WriteSettingsPermissions =
        {
            Manifest.Permission.WriteSettings
        };

        static readonly string[] WiFiSettingsPermissions =
        {
            Manifest.Permission.AccessWifiState,
            Manifest.Permission.ChangeWifiState,
            Manifest.Permission.AccessFineLocation //Needed to determine SSID of Wifi network (Android restriction)
        };

        /// <summary>
        /// Application-wide context, used for system services and the settings content resolver.
        /// </summary>
        static Context Context => Android.App.Application.Context;

        public async Task<bool> IsUserLoggedIn()
        {
            // Always reports a logged-in user.
            var logged = await Task.FromResult(true);
            return logged;
        }

        public void SetSystemVisibilityOff()
        {
            MainActivity._singleton?.SetSystemVisibilityOff();
        }

        public int Brightness
        {
            get
            {
                // Reads the system brightness setting through the content resolver. A missing
                // setting makes Android throw rather than return a default.
                return Settings.System.GetInt(Context.ContentResolver, Settings.System.ScreenBrightness);
            }
            set
            {
                // Without write-settings access the new value is dropped. The check also opens the
                // system screen where the user can grant that access.
                if (!IsSettingsWritePermissionGranted())
                    return;

                Settings.System.PutInt(Context.ContentResolver, Settings.System.ScreenBrightness, value);
            }
        }

        public bool BrightnessAuto
        {
            get
            {
                // Mode 1 is Android's automatic brightness; any other value reads as manual.
                if(Settings.System.GetInt(Context.ContentResolver, Settings.System.ScreenBrightnessMode) != 1)
                    return false;
                return true;
            }
            set
            {
                if (!IsSettingsWritePermissionGranted())
                    return;

                // Writes 1 for automatic and 0 for manual.
                Settings.System.PutInt(Context.ContentResolver, Settings.System.ScreenBrightnessMode, (value ? 1 : 0));
            }
        }

        /// <summary>
        /// Returns true when the app may change system settings. Otherwise it opens the
        /// manage-write-settings screen for this package and returns false. Any exception also
        /// yields false.
        /// </summary>
        public static bool IsSettingsWritePermissionGranted()
        {
            var activity = MainActivity._singleton;
            try
            {
                if (Settings.System.CanWrite(activity))
                    return true;
                else
                {
                    string packageName = activity.PackageName;
                    Intent intent = new Intent();
                    intent.SetAction(Android.Provider.Settings.ActionManageWriteSettings);
                    intent.SetData(Android.Net.Uri.Parse("package:" + packageName));
                    activity.StartActivity(intent);
                }
            }
            catch
            {
            }
            return false;
        }

        public static bool IsPermissionsGranted(string[] permissions)
        {
            var activity = MainActivity._singleton;

            // Only the first entry is checked. If it is not granted, the whole array is requested
            // with request code 0, and the method returns false without waiting for the user's
            // answer.
            if (ContextCompat.CheckSelfPermission(activity, permissions[0]) != (int)global::Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(activity, permissions, 0);
                return false;
            }

            return true;
        }

        public void InstallApk(string filePath)
        {
            // A missing file does nothing.
            bool fileExists = System.IO.File.Exists(filePath);
            if (fileExists)
            {
                Intent promptInstall = new Intent(Intent.ActionView);
                promptInstall.AddFlags(ActivityFlags.ClearTop);
                Android.Net.Uri downloadLocation;
                Java.IO.File file = new Java.IO.File(filePath);
                // From API 24 a file URI cannot be handed to another app. So a content URI from
                // the app's FileProvider, with authority "<package>.fileprovider", is used, and
                // read access is granted on the intent.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    downloadLocation = FileProvider.GetUriForFile(MainActivity._singleton, MainActivity._singleton?.ApplicationContext.PackageName + ".fileprovider" ,file);
                    promptInstall.AddFlags(ActivityFlags.GrantReadUriPermission);
                }
                else
                {
                    downloadLocation = Android.Net.Uri.FromFile(file);
                }

                // The APK MIME type makes Android open its package installer.
                promptInstall.SetDataAndType(downloadLocation, "application/vnd.android.package-archive");
                MainActivity._singleton?.StartActivity(promptInstall);
            }
        }

        public void WakeLockScreenOn()
        {
            PowerManager manager = (PowerManager)Context.GetSystemService(Context.PowerService);
            // AcquireCausesWakeup turns the screen on when the lock is acquired. Releasing it at
            // once leaves the screen on only until the normal timeout.
            PowerManager.WakeLock mWl = manager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, "JalreNorClient");

            mWl?.Acquire();

            mWl?.Release();
        }

        public void WakeLockScreenOff()
        {
            PowerManager manager = (PowerManager)Context.GetSystemService(Context.PowerService);
            // Asks PowerManager to put the device to sleep, using the current uptime as the event
            // time.
            manager.GoToSleep(SystemClock.UptimeMillis());
        }

        public bool ExecCommand(string[] command, string subCommand = null)
        {
            try
            {
                // Runs the given program. When subCommand is set, it is written to the process's
                // standard input, which is then closed so the program sees end of input.
                Java.Lang.Process process = Java.Lang.Runtime.GetRuntime().Exec(command);
                if (subCommand != null)
                {
                    BufferedWriter bw = new BufferedWriter(new OutputStreamWriter(process.OutputStream));
                    bw.Write(subCommand.ToCharArray());
                    bw.Flush();
                    bw.Close();
                }

                // Standard output is read to the end, 4096 chars at a time, before WaitFor, so a
                // full output pipe cannot stall the process.
                BufferedReader br = new BufferedReader(new InputStreamReader(process.InputStream));
                char[] buffer = new char[4096];
                Java.Lang.StringBuffer output = new Java.Lang.StringBuffer();
                int read;
                while ((read = br.Read(buffer)) > 0)
                {
                    output.Append(buffer, 0, read);
                }
                br.Close();

                // Wait for process to finish
                process.WaitFor();
                Android.Util.Log.Warn("ROOT COMMAND", output.ToString());
                // True means the command ran to completion; the exit code is not checked.
                return true;
            }
            catch (Java.Lang.Exception ex)
            {
                ex.PrintStackTrace();
                return false;
            }
        }

        public void QuitApp()
        {
            string packageName = MainActivity._singleton?.ApplicationContext.PackageName;
            // Tries to force-stop the app's own package through su. If that cannot run, it falls
            // back to finishing the activity and exiting the process with status 0.
            var root = this.ExecCommand(new string[] { @"/system/xbin/su" }, "am force-stop " + packageName);
            if (!root)
            {
                try
                {
                    MainActivity._singleton?.Finish();
                    Java.Lang.JavaSystem.Exit(0);
                }
                catch (Java.Lang.Exception ex)
                {
                    ex.PrintStackTrace();
                }
            }
        }
    }
}
