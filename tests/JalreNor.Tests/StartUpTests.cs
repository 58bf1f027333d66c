/*
 * Tests the Android head. MainActivity starts on SplashPage and then shows SetupPage when there is
 * no saved login. BootReceiver starts MainActivity in a new task, and the admin receiver callbacks
 * start nothing. The services registered in DependencyService answer from StandInDevice's battery,
 * volume and settings. The device-based tests run their bodies through OwnProcess.RunAsync; the
 * admin test runs directly.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.StandIn;
using JalreNor.Droid;
using Xamarin.Forms;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// The Android head: start-up, start after boot, and the platform services the app asks for.
    /// </summary>
    [Collection("Site")]
    public class StartUpTests
    {
        [Fact]
        public Task MainActivityStartsTheAppOnTheSplashPageThenSetupWithoutASavedLogin() => OwnProcess.RunAsync(StartUp);

        private static async Task StartUp()
        {
            var (activity, firstPage) = await Panel.LaunchAsync();

            // The page shown at launch is SplashPage, and SetupPage follows only later.
            Assert.IsType<SplashPage>(firstPage);
            Assert.IsType<App>(Xamarin.Forms.Application.Current);
            Assert.IsType<BatteryImplementation>(DependencyService.Get<IBattery>());
            Assert.Same(DependencyService.Get<IMedia>(), DependencyService.Get<IMedia>());
            // NewInstance gives a fresh IYesNoDialog on each call, while plain Get returns the
            // same IMedia twice.
            Assert.NotSame(DependencyService.Get<IYesNoDialog>(DependencyFetchTarget.NewInstance), DependencyService.Get<IYesNoDialog>(DependencyFetchTarget.NewInstance));
            await Panel.WaitForPageAsync<SetupPage>();
        }

        [Fact]
        public Task BootStartsMainActivityInANewTask() => OwnProcess.RunAsync(Boot);

        private static async Task Boot()
        {
            // Counting first lets the test look only at intents started after this point.
            var intentsBefore = StandInDevice.StartedIntents.Count;

            await Panel.OnMainThread(() => new BootReceiver().OnReceive(Android.App.Application.Context, new Intent(Intent.ActionBootCompleted)));

            var started = StandInDevice.StartedIntents.Skip(intentsBefore).Single();
            Assert.Equal(typeof(MainActivity), started.ComponentType);
            // The started intent must carry the NewTask flag, and the activity must then be on top
            // and not finishing.
            Assert.True((started.Flags & ActivityFlags.NewTask) != 0);
            Assert.True(await Panel.OnMainThread(() => StandInDevice.TopActivity is MainActivity main && !main.IsFinishing));
        }

        [Fact]
        public void AdminCallbacksRunAndStartNothing()
        {
            // This test calls the receiver directly with a null context.
            var receiver = new AdminReceiver();
            var intentsBefore = StandInDevice.StartedIntents.Count;

            receiver.OnReceive(null, new Intent(Android.App.Admin.DeviceAdminReceiver.ActionDeviceAdminEnabled));
            receiver.OnReceive(null, new Intent("android.app.action.DEVICE_ADMIN_DISABLED"));
            receiver.OnLockTaskModeEntering(null, new Intent(), "no.veltelio.panel");
            receiver.OnLockTaskModeExiting(null, new Intent());

            Assert.Equal(intentsBefore, StandInDevice.StartedIntents.Count);
        }

        [Fact]
        public Task ServicesAnswerFromTheDevice() => OwnProcess.RunAsync(Services);

        private static async Task Services()
        {
            await Panel.LaunchAsync();
            // Level 45 on a scale of 50 gives 45 * 100 / 50 = 90 percent, and USB power gives the
            // Charging status.
            StandInDevice.BatteryLevel = 45;
            StandInDevice.BatteryScale = 50;
            StandInDevice.BatteryPlugged = BatteryPlugged.Usb;
            var battery = DependencyService.Get<IBattery>();
            Assert.Equal(90, battery.RemainingChargePercent);
            Assert.Equal(BatteryStatus.Charging, battery.Status);
            Assert.Equal(PowerSource.Usb, battery.PowerSource);

            var media = DependencyService.Get<IMedia>();
            media.SetMediaVolume(5);
            Assert.Equal(5, (int)media.MediaVolume);
            Assert.Equal(StandInDevice.MusicMaxVolume, media.MediaMaxVolume);

            var deviceId = DependencyService.Get<IDeviceDetails>().DeviceId();
            Assert.Equal(deviceId, new DeviceDetailsImplementation().DeviceId());
            // The device id is the same from both implementations and parses as a Guid.
            Assert.True(System.Guid.TryParse(deviceId, out _));

            var native = DependencyService.Get<INativeService>();
            var brightness = native.Brightness;
            // Without write permission, the brightness set is dropped and
            // ActionManageWriteSettings is the last intent started. The same set succeeds once
            // permission is granted.
            StandInDevice.CanWriteSettings = false;
            native.Brightness = brightness + 10;
            Assert.Equal(brightness, native.Brightness);
            Assert.Equal(Android.Provider.Settings.ActionManageWriteSettings, StandInDevice.StartedIntents.Last().Action);
            StandInDevice.CanWriteSettings = true;
            native.Brightness = brightness + 10;
            Assert.Equal(brightness + 10, native.Brightness);
        }
    }
}
