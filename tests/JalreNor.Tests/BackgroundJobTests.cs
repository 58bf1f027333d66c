using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using JalreNor.Site;
using Newtonsoft.Json.Linq;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// The running panel's background jobs against the Site, each driven by its own method rather
    /// than by its interval: config check, status report, software update, telemetry and crash
    /// report; and its sleep, resume and notifications.
    /// </summary>
    [Collection("Site")]
    public class BackgroundJobTests
    {
        /// <summary>
        /// Returns the bodies of the seeded panel's records of the given kind. ToList runs inside
        /// the lock, so the deferred Where/Select query is enumerated while Store.Sync is held, not
        /// after it is released.
        /// </summary>
        private static List<JToken> Records(SiteHost site, string kind)
        {
            lock (site.Store.Sync)
            {
                return site.Store.ClientRecords.Where(r => r.ClientId == Seed.PanelClientId && r.Kind == kind).Select(r => r.Body).ToList();
            }
        }

        /// <summary>
        /// An install request is a view intent whose MIME type is the Android package archive; the
        /// update test looks for one among the started intents.
        /// </summary>
        private static bool IsInstall(Intent intent) => intent.Action == Intent.ActionView && intent.Type == "application/vnd.android.package-archive";

        [Fact]
        public Task ConfigCheckAndProjectChangeReinitialiseThePanel() => OwnProcess.RunAsync(ConfigCheck);

        private static async Task ConfigCheck()
        {
            await using var site = await SiteHost.StartAsync();
            await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);
            // Kept so the test can tell, by reference, when the configuration change has replaced
            // the client.
            var first = App.Client;

            site.Store.SetPanelConfiguration(Seed.PanelClientId, WallPanelType.HcWc, Seed.RoomId);
            // Called directly instead of waiting for its interval. The new HcWc type should swap
            // in the HCWC lock page and bring up a new client whose controller connection reaches
            // ConnectedBoth.
            await first.CheckClientDeviceDetailsAsync();
            await Panel.WaitForPageAsync<HCWCLockPage>();
            Assert.Equal(WallPanelType.HcWc, App.PanelType);
            await Seed.Eventually(() => App.Client != first && App.Client?.ControllerClientManager?.Client.ConnectionLastState == MultiplexingClientConnectionState.ConnectedBoth);

            var second = App.Client;
            // A modified project should replace the client once more, keep the HCWC lock page and
            // leave a RehashedProject event on the Site.
            site.Store.MarkProjectModified(Seed.ProjectId);
            await Seed.Eventually(() => App.Client != second && App.Client?.ControllerClientManager != null);
            await Panel.WaitForPageAsync<HCWCLockPage>();
            await Seed.Eventually(() => Records(site, "event").Any(e => (string)e["Title"] == "RehashedProject"));
        }

        [Fact]
        public Task StatusReportTellsTheSiteBatteryVersionAndAddress() => OwnProcess.RunAsync(StatusReport);

        private static async Task StatusReport()
        {
            await using var site = await SiteHost.StartAsync();
            // Stored before the page opens so that the report can carry it as DeviceLocalIp.
            await SecureStorage.SetAsync("ipaddress", "127.0.0.1");
            await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);
            // One report arrives on its own after start-up. Waiting for it makes the report sent
            // below the last status record.
            await Seed.Eventually(() => Records(site, "status").Count == 1);

            // A level of 45 with no charger plugged and a discharging status is expected to report
            // DeviceIsCharging as false.
            StandInDevice.BatteryLevel = 45;
            StandInDevice.BatteryPlugged = 0;
            StandInDevice.BatteryStatus = Android.OS.BatteryStatus.Discharging;
            await App.Client.ReportStatusAsync(CancellationToken.None);

            var status = Records(site, "status").Last();
            Assert.Equal(("1.0.0", 45, false, "127.0.0.1"),
                ((string)status["ClientVersion"], (int)status["DeviceBatteryPercent"], (bool)status["DeviceIsCharging"], (string)status["DeviceLocalIp"]));
        }

        [Fact]
        public Task NewerReleaseIsDownloadedWithProgressAndInstalledTheSameOneIsNot() => OwnProcess.RunAsync(SoftwareUpdate);

        private static async Task SoftwareUpdate()
        {
            await using var site = await SiteHost.StartAsync();
            var release = site.Store.Data.Releases.Single();
            // The store's only release is edited in place. At 1.0.0 it equals the version the
            // status test expects, so the first check should log AppIsUpToDate and start no
            // install.
            release.Version = "1.0.0";
            var settings = await Panel.OpenSettingsAsync(site);
            await Seed.Eventually(() => BackLog.BackLogList.Any(line => line.EndsWith("AppIsUpToDate")));
            Assert.DoesNotContain(StandInDevice.StartedIntents, IsInstall);

            // A higher version makes the check download the package to Download/new.apk, with
            // progress reaching 100, and then start the install intent. The downloaded file must
            // match the release's file byte for byte.
            release.Version = "2.0.0";
            await Panel.ExecuteAsync(settings.CheckForTheUpdatesCommand);
            await Seed.Eventually(() => StandInDevice.StartedIntents.Any(IsInstall));
            Assert.Equal(100f, settings.DownloadPercentComplete);
            var apk = Path.Combine(StandInDevice.ExternalFilesFolder, "Download", "new.apk");
            Assert.Equal(File.ReadAllBytes(Path.Combine(site.Store.BaseDirectory, release.File)), File.ReadAllBytes(apk));
        }

        [Fact]
        public Task TelemetryTracesAndTheCrashReportReachTheSite() => OwnProcess.RunAsync(Telemetry);

        private static async Task Telemetry()
        {
            await using var site = await SiteHost.StartAsync();
            await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);

            // SendTelemetry is not awaited, so its event is polled for below. The traces are
            // expected in the order they were sent: the slow answer first, then the crash.
            LoggingManager.SendTelemetry("PanelTested", new Dictionary<string, string> { { "Room", "101" } });
            await App.Client.CreateTraceTelemetryAsync("Slow answer", "3 s");
            // The unhandled-exception handler is called by hand with a null sender.
            // LogCrashReportAsync is then expected to send that exception as a Crash trace whose
            // details contain its message.
            LoggingManager.CurrentDomainOnUnhandledException(null, new UnhandledExceptionEventArgs(new InvalidOperationException("Panel crashed"), true));
            await LoggingManager.LogCrashReportAsync();

            await Seed.Eventually(() => Records(site, "event").Any(e => (string)e["Title"] == "PanelTested" && (string)e["Details"] == "Room: 101"));
            var traces = Records(site, "trace");
            Assert.Equal(("Slow answer", "3 s"), ((string)traces[0]["Title"], (string)traces[0]["Details"]));
            Assert.Equal("Crash", (string)traces[1]["Title"]);
            Assert.Contains("Panel crashed", (string)traces[1]["Details"]);
        }

        [Fact]
        public Task SleepThenResumeRefreshesTheZoneInfo() => OwnProcess.RunAsync(SleepResume);

        private static async Task SleepResume()
        {
            await using var site = await SiteHost.StartAsync();
            // This panel address opens the info lock page. Its UserName is expected to show the
            // zone's display text.
            var info = (InfoLockViewModel)(await Panel.OpenLockPageAsync<InfoPanelLockPage>(site, "02:00:00:00:00:02")).BindingContext;
            await Seed.Eventually(() => info.UserName == "Ruth Resident");

            // Pause and resume run on the main thread. The zone text is changed while the panel
            // sleeps, so only a refresh on resume can bring it to UserName.
            await Panel.OnMainThread(() => StandInDevice.TopActivity.PerformPause());
            Assert.True(JalreNorClient.IsSleeping);
            site.Store.Zone(Seed.RoomId).DisplayText = "Back at three";
            await Panel.OnMainThread(() => StandInDevice.TopActivity.PerformResume());
            Assert.False(JalreNorClient.IsSleeping);
            await Seed.Eventually(() => info.UserName == "Back at three");
        }

        [Fact]
        public Task ErrorStripShowsAFailedCommandAndAToastShows() => OwnProcess.RunAsync(Notifications);

        private static async Task Notifications()
        {
            await using var site = await SiteHost.StartAsync();
            var page = await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);
            var room = (RoomLockViewModel)page.BindingContext;

            // Action 999 is not registered, and the failure expected is a NullReferenceException.
            // The strip should show that exception's default message in red; the message is built
            // rather than written out because .NET can localise it.
            await Panel.ExecuteAsync(room.InvokeFunctionCommand, new ControllerAction(999, "Unregistered", null));
            var strip = await Panel.OnMainThread(() => Panel.Find<NotificationView>(page));
            await Seed.Eventually(() => strip.IsVisible);
            Assert.Equal((new NullReferenceException().Message, UIUtils.RedColor), (strip.Text, strip.BackgroundColor));

            // The toast is read back from ToastRecorder and must sit at the top of the screen for
            // thirty seconds.
            await Panel.OnMainThread(() => UIUtils.ShowToast("Panel updated"));
            var toast = await Panel.OnMainThread(() => ((Acr.UserDialogs.ToastRecorder)Acr.UserDialogs.UserDialogs.Instance).LastToast);
            Assert.Equal(("Panel updated", Acr.UserDialogs.ToastPosition.Top, TimeSpan.FromSeconds(30)), (toast.Message, toast.Position, toast.Duration));
        }
    }
}
