using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using JalreNor.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// The panel as the Android stand-in runs it: one main thread pumping the looper for the whole
    /// test run, on which MainActivity is launched and the screen is read.
    /// </summary>
    internal static class Panel
    {
        static Panel()
        {
            var thread = new Thread(() =>
            {
                MainLooper.Prepare();
                while (true)
                {
                    try
                    {
                        MainLooper.Run();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Main thread: " + e);
                    }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public static Task<T> OnMainThread<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainLooper.Post(() =>
            {
                try
                {
                    done.SetResult(action());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static Task OnMainThread(Action action) => OnMainThread(() => { action(); return true; });

        /// <summary>
        /// Launches MainActivity as Android does and returns it with the page it shows at once.
        /// </summary>
        public static Task<(MainActivity Activity, Page Page)> LaunchAsync() => OnMainThread(() =>
        {
            var activity = (MainActivity)StandInDevice.Launch(new Intent(Android.App.Application.Context, typeof(MainActivity)));
            return (activity, activity.ShownPage);
        });

        public static Task<Page> ShownPageAsync() => OnMainThread(() => (StandInDevice.TopActivity as FormsAppCompatActivity)?.ShownPage);

        /// <summary>
        /// Starts from the panel's saved login, as after setup, and waits for its lock page with
        /// both links up.
        /// </summary>
        public static async Task<TPage> OpenLockPageAsync<TPage>(JalreNor.Site.SiteHost site, string mac = Seed.PanelMac) where TPage : Page
        {
            await DbHelper.RefreshDbToken(await Seed.PanelTokenAsync(site, mac), Seed.ProjectId, Seed.RoomId, 0, true);
            await LaunchAsync();
            var page = await WaitForPageAsync<TPage>();
            await Seed.Eventually(() => App.Client.ControllerClientManager.Client.ConnectionLastState == Veltelio.MultiplexingClientConnectionState.ConnectedBoth);
            return page;
        }

        /// <summary>
        /// The global settings page, opened from the room panel's lock page.
        /// </summary>
        public static async Task<GlobalSettingsViewModel> OpenSettingsAsync(JalreNor.Site.SiteHost site)
        {
            return await OpenSettingsAsync(await OpenLockPageAsync<RoomPanelLockPage>(site));
        }

        /// <summary>
        /// The global settings page, opened from the lock page shown.
        /// </summary>
        public static async Task<GlobalSettingsViewModel> OpenSettingsAsync(Page lockPage)
        {
            await ExecuteAsync(((BaseViewModel)lockPage.BindingContext).ViewGlobalSettingsCommand);
            return (GlobalSettingsViewModel)(await WaitForPageAsync<GlobalSettingsPage>()).BindingContext;
        }

        public static T Find<T>(Element root) where T : Element
        {
            return root as T ?? ((IElementController)root).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Double-taps the lock page's logo, then drags its unlock slider to the end.
        /// </summary>
        public static async Task UnlockAsync(Page page)
        {
            var unlock = Find<UnlockSlider>(page);
            var logo = unlock.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            await ExecuteAsync(logo.Command, logo.CommandParameter);
            await ExecuteAsync(logo.Command, logo.CommandParameter);
            await OnMainThread(() =>
            {
                var slider = Find<SlideToActView>(page);
                var pan = (IPanGestureController)slider.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
                pan.SendPanStarted(slider, 1);
                pan.SendPan(slider, StandInDevice.ScreenWidthPixels, 0, 1);
                pan.SendPanCompleted(slider, 1);
            });
        }

        public static Task ExecuteAsync(System.Windows.Input.ICommand command, object parameter = null) =>
            OnMainThread(() => command.Execute(parameter));

        /// <summary>
        /// The dialog on screen, once one shows.
        /// </summary>
        public static async Task<AndroidX.AppCompat.App.AlertDialog> WaitForDialogAsync(int seconds = 30)
        {
            AndroidX.AppCompat.App.AlertDialog dialog = null;
            await Seed.Eventually(() => (dialog = StandInDevice.Dialogs.LastOrDefault(d => d.IsShowing)) != null, seconds);
            return dialog;
        }

        public static async Task<TPage> WaitForPageAsync<TPage>(int seconds = 30) where TPage : Page
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                if (await ShownPageAsync() is TPage page)
                {
                    return page;
                }
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), typeof(TPage).Name + " not shown in " + seconds + " s");
                await Task.Delay(50);
            }
        }
    }
}
