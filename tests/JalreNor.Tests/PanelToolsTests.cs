/*
 * Each Fact hands a private body to OwnProcess.RunAsync, and each body starts a Site with await
 * using so it is disposed when the body ends. The body then logs a panel in and waits for its lock
 * page through Panel. From there it either writes object values into site.Store and polls the lock
 * page's view models with Seed.Eventually, or runs commands to reach the settings pages. Commands
 * and view-model sets go through Panel on the main thread. Device effects are read back from
 * StandInDevice: its settings, volume, executed commands, dialogs and files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// The panel's alarms, its events log, the logging tool and the global settings, from the lock
    /// page against the Site.
    /// </summary>
    [Collection("Site")]
    public class PanelToolsTests
    {
        /// <summary>
        /// Object ids under Seed.ProjectId that these tests write values to with site.Store.Write.
        /// </summary>
        private const int PatientCall = 29, BedSensor = 60, EpilepsySensor = 67;

        [Fact]
        public Task AlarmsShowOnTheLockPageAndTheEventsLogGroupsThem() => OwnProcess.RunAsync(Alarms);

        /// <summary>
        /// Raises and clears the bed alarm, then leaves the epilepsy sensor at a non-alarm value.
        /// The events log should therefore end with bed as its one active group and epilepsy as its
        /// one past group.
        /// </summary>
        private static async Task Alarms()
        {
            await using var site = await SiteHost.StartAsync();
            // This MAC logs in a panel whose lock page is InfoPanelLockPage; the default PanelMac,
            // as used by OpenSettingsAsync(site), yields RoomPanelLockPage.
            var lockPage = await Panel.OpenLockPageAsync<InfoPanelLockPage>(site, "02:00:00:00:00:02");
            var info = (InfoLockViewModel)lockPage.BindingContext;

            // Writing 50.0 must raise the bed sensor's alarm item on the lock page; writing 0.0
            // just after must hide it again.
            site.Store.Write(Seed.ProjectId, BedSensor, 0, 50.0);
            // AlarmItem stays null until the update reaches the view model, so the condition uses
            // ?. rather than throwing.
            await Seed.Eventually(() => info.AlarmItem?.Alarm.Id == BedSensor);
            // The bed alarm's design is yellow with black text and the FOSocialCare image, unlike
            // the red and white design the epilepsy entry gets below.
            Assert.Equal((Icons.FOSocialCare, Xamarin.Forms.Color.Black), (info.AlarmItem.AlarmImageString, info.AlarmItem.FontColor));
            Assert.Equal((Xamarin.Forms.Color)AlarmColors.Yellow, info.AlarmItem.Color);
            site.Store.Write(Seed.ProjectId, BedSensor, 0, 0.0);
            await Seed.Eventually(() => !info.IsAlarmVisible);
            // A value that is no alarm state: the log colours the alarm by its type.
            site.Store.Write(Seed.ProjectId, EpilepsySensor, 0, 1.0);

            await Panel.ExecuteAsync(info.ViewInfoPanelCommand);
            var panel = (InfoPanelViewModel)(await Panel.WaitForPageAsync<InfoPanelPage>()).BindingContext;
            await Panel.ExecuteAsync(panel.ViewInfoPanelSettingsCommand);
            var log = (EventsLogViewModel)(await Panel.WaitForPageAsync<InfoPanelSettingsPage>()).BindingContext;
            // Both counts are awaited together because the log fills after its page shows;
            // checking them at once could find empty groups.
            await Seed.Eventually(() => log.EventGroupActive.Count == 1 && log.EventGroupPast.Count == 1);

            var bed = log.EventGroupActive.Single();
            // ModesText has one line per mode, joined with Environment.NewLine, and each line
            // reads as the mode name, the day names, then start - end time.
            Assert.Equal((Icons.FOOutOfBed[0], AppResources.Day + ", " + AppResources.Weekend + " 08:00 - 20:00" + Environment.NewLine
                + AppResources.Night + ", " + AppResources.Monday + ", " + AppResources.Tuesday + " 22:00 - 07:00"), (bed.Icon, bed.ModesText));
            var epilepsy = log.EventGroupPast.Single();
            Assert.Equal(("Epilepsy sensor", Icons.FOEpilepsy[0], AppResources.AllTime), (epilepsy.Alarm.FriendlyName, epilepsy.Icon, epilepsy.ModesText));
            // AlarmImageString is FOSocialCare while Icon is the sensor's own FOEpilepsy glyph, so
            // the two properties are filled from different sources.
            Assert.Equal(((Xamarin.Forms.Color)AlarmColors.Red, Xamarin.Forms.Color.White, Icons.FOSocialCare), (epilepsy.Color, epilepsy.FontColor, epilepsy.AlarmImageString));
        }

        [Fact]
        public Task AlarmItemTakesItsColourAndIconFromTheCallState() => OwnProcess.RunAsync(AlarmColours);

        /// <summary>
        /// Writes three states in turn to the same patient-call object. Each write must replace the
        /// item's colour, icon and gradient; for example, 10.0 gives Red, FOEmergency and
        /// RedGradient.
        /// </summary>
        private static async Task AlarmColours()
        {
            await using var site = await SiteHost.StartAsync();
            var info = (InfoLockViewModel)(await Panel.OpenLockPageAsync<InfoPanelLockPage>(site, "02:00:00:00:00:02")).BindingContext;

            // Each tuple holds the state written, the expected colour, the icon and the gradient,
            // in that order.
            foreach (var (state, colour, icon, gradient) in new[] { (10.0, AlarmColors.Red, Icons.FOEmergency, UIUtils.RedGradient),
                (110.0, AlarmColors.Blue, Icons.FAExclamation, UIUtils.BlueGradient), (88.0, AlarmColors.Green, Icons.FOPresent, UIUtils.GreenGradientOn) })
            {
                site.Store.Write(Seed.ProjectId, PatientCall, 0, state);
                // The item's design is fixed when it is made, on the alarm's update.
                await Seed.Eventually(() => info.AlarmItem?.AlarmGradient == gradient);
                // Status is the written double cast through int, so writing 110.0 must surface as
                // (AlarmStateCodes)110 alongside the blue design.
                Assert.Equal(((Xamarin.Forms.Color)colour, Xamarin.Forms.Color.White, icon, (AlarmStateCodes)(int)state),
                    (info.AlarmItem.Color, info.AlarmItem.FontColor, info.AlarmItem.AlarmImageString, info.AlarmItem.Alarm.Status));
            }
        }

        [Fact]
        public Task LoggingToolListsTheBacklogCopiesALineAndSharesTheLogFiles() => OwnProcess.RunAsync(LoggingTool);

        /// <summary>
        /// Opens the logging tool from global settings and finds the start-up line in its backlog.
        /// Selecting that line must copy it to the clipboard, and downloading must write it into
        /// two log files.
        /// </summary>
        private static async Task LoggingTool()
        {
            await using var site = await SiteHost.StartAsync();
            var settings = await Panel.OpenSettingsAsync(site);
            await Panel.ExecuteAsync(settings.ShowLoggingToolCommand);
            var logging = (LoggingViewModel)(await Panel.WaitForPageAsync<LoggingPage>()).BindingContext;

            var started = logging.Items.Single(line => line.Contains("INFO: App Started"));
            // The view model answers this set by copying the line to the clipboard and clearing
            // SelectedItem, and the next wait checks both.
            await Panel.OnMainThread(() => logging.SelectedItem = started);
            await Seed.Eventually(() => Xamarin.Essentials.Clipboard.Text == started && logging.SelectedItem == null);

            await Panel.ExecuteAsync(logging.DownloadLogsCommand);
            var download = Path.Combine(StandInDevice.ExternalFilesFolder, "Download");
            // The pattern matches the plain PanelDevice.log.txt and one copy named with a prefix
            // and " - ". The prefixed copy is found with Single and its content is polled rather
            // than read once.
            await Seed.Eventually(() => Directory.GetFiles(download, "*PanelDevice.log.txt").Length == 2);
            Assert.Contains(started, File.ReadAllText(Path.Combine(download, "PanelDevice.log.txt")));
            await Seed.Eventually(() => File.ReadAllText(Directory.GetFiles(download, "* - PanelDevice.log.txt").Single()).Contains(started));
            // The download must finish without leaving any dialog open.
            Assert.DoesNotContain(StandInDevice.Dialogs, d => d.IsShowing);
        }

        [Fact]
        public Task GlobalSettingsSetTheDeviceResetTheRoomAndRunTheSystemCommands() => OwnProcess.RunAsync(GlobalSettings);

        /// <summary>
        /// Reads the device's starting brightness and sound, applies new ones through the
        /// drag-completed commands, resets object 21 through a confirmed dialog, and runs both
        /// reboot choices.
        /// </summary>
        private static async Task GlobalSettings()
        {
            await using var site = await SiteHost.StartAsync();
            // With CanWriteSettings false, a brightness write is dropped and the
            // manage-write-settings intent starts instead, as StartUpTests shows, so it is set
            // true first.
            StandInDevice.CanWriteSettings = true;
            var settings = await Panel.OpenSettingsAsync(site);
            Assert.Equal(128.0, settings.BrightnessValue);
            // SoundValue is a fraction of the top volume; 8.0 / 15 is checked to 5 decimals, and
            // SoundValue 1 becomes MusicVolume 15 below.
            Assert.Equal(8.0 / 15, settings.SoundValue, 5);

            await Panel.OnMainThread(() =>
            {
                settings.BrightnessValue = 200;
                settings.AutoBrightnessValue = true;
                settings.SoundValue = 1;
                settings.IsDebugLogEnabled = false;
            });
            // The property sets come first and the two drag-completed commands run after them. The
            // tuple then expects brightness 200, brightness mode 1 for automatic, volume 15 and
            // the debug log off.
            await Panel.ExecuteAsync(settings.BrightnessDimmerDragCompletedCommand);
            await Panel.ExecuteAsync(settings.SoundDimmerDragCompletedCommand);
            Assert.Equal((200, 1, 15, false), (StandInDevice.SystemSettings["screen_brightness"], StandInDevice.SystemSettings["screen_brightness_mode"], StandInDevice.MusicVolume, BackLog.GetDebugLogEnabled()));

            // Object 21 is moved to 90.0 so the reset has something to undo; after the dialog is
            // confirmed it must read 30.0 again.
            site.Store.Write(Seed.ProjectId, 21, 0, 90.0);
            await Panel.ExecuteAsync(settings.ResetToDefaultsCommand);
            await Panel.OnMainThread((await Panel.WaitForDialogAsync()).ClickPositive);
            await Seed.Eventually(() => (double)site.Store.Read(Seed.ProjectId, 21, 0) == 30.0);

            // Choice 0 and choice 1 of the reboot sheet each add one executed command. Waiting for
            // IsLoading to clear keeps the second RebootCommand from starting while the first is
            // still busy.
            foreach (var choice in new[] { 0, 1 })
            {
                await Panel.ExecuteAsync(settings.RebootCommand);
                var sheet = await Panel.WaitForDialogAsync();
                await Panel.OnMainThread(() => sheet.ClickItem(choice));
                await Seed.Eventually(() => StandInDevice.ExecutedCommands.Count == choice + 1 && !settings.IsLoading);
            }
            // Each command is an argument list joined with spaces. Choice 0 runs su with -c reboot
            // now, and choice 1 runs su alone.
            Assert.Equal(new[] { "/system/xbin/su -c reboot now", "/system/xbin/su" }, StandInDevice.ExecutedCommands.Select(c => string.Join(" ", c)));
        }

        [Fact]
        public Task PanelTypeChangeUnsubscribesAndOpensTheNewLockPage() => OwnProcess.RunAsync(PanelTypeChange);

        /// <summary>
        /// Logs in with a user token and panel type Inside, then switches the type to Outside
        /// through global settings. The confirmed switch must open the info lock page, replace the
        /// client and disconnect the old one.
        /// </summary>
        private static async Task PanelTypeChange()
        {
            await using var site = await SiteHost.StartAsync();
            // A panel logged in by hand: no device configuration on the Site puts its type back.
            await DbHelper.RefreshDbToken(await Seed.UserTokenAsync(site), Seed.ProjectId, Seed.RoomId, (int)WallPanelType.Inside);
            await Panel.LaunchAsync();
            var settings = await Panel.OpenSettingsAsync(await Panel.WaitForPageAsync<RoomPanelLockPage>());
            // The client in use before the switch is kept so the test can show it is replaced and
            // then disconnected.
            var links = App.Client.ControllerClientManager.Client;

            // PanelTypeInt 1 is the value the asserts below read back as WallPanelType.Outside;
            // the question names that type and the room's zone.
            await Panel.OnMainThread(() => settings.PanelTypeInt = 1);
            await Panel.ExecuteAsync(settings.ApplyPanelGuiCommand);
            var question = await Panel.WaitForDialogAsync();
            Assert.Equal(string.Format(AppResources.DoWantGuiForZone, AppResources.Outside, "Room 101"), question.Message);
            await Panel.OnMainThread(question.ClickPositive);

            await Panel.WaitForPageAsync<InfoPanelLockPage>();
            Assert.Equal(WallPanelType.Outside, App.PanelType);
            Assert.NotSame(links, App.Client.ControllerClientManager.Client);
            // The old client's primary controller link must reach Disconnected once the new client
            // takes over.
            await Seed.Eventually(() => links.PrimaryControllerClient.Value.ConnectionState == ControllerClient.ControllerClientConnectionState.Disconnected);
        }
    }
}
