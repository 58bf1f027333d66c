/*
 * Each scenario prepares what a launch finds and then checks where the app ends up. It may seed a
 * saved Login row through DbHelper.RefreshDbToken, a stored token and server through
 * RefreshTokenStorage, or only a MAC under "deviceid_mac". Then it starts the app and waits for
 * either the lock page or the setup page. Afterwards it checks what was saved: the Login table and
 * the SecureStorage keys "token" and "server". Each scenario runs through OwnProcess, so every
 * launch starts from a fresh process.
 */
using System.Linq;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// Getting the panel to its lock page: from the saved login, by panel setup, by manual login;
    /// and logging off.
    /// </summary>
    [Collection("Site")]
    public class LoginTests
    {
        /// <summary>
        /// The Fact passes the scenario to OwnProcess.RunAsync, which runs the static method in a
        /// separate dotnet process. The test fails if that process exits with a nonzero code or is
        /// still running after 180 seconds.
        /// </summary>
        [Fact]
        public Task SavedLoginOpensTheLockPageOfItsPanelType() => OwnProcess.RunAsync(SavedLogin);

        private static async Task SavedLogin()
        {
            await using var site = await SiteHost.StartAsync();
            // Saves a Login row for a valid panel token with project, room, the Inside type and
            // the module flag set to true, so the launch can skip setup.
            await DbHelper.RefreshDbToken(await Seed.PanelTokenAsync(site), Seed.ProjectId, Seed.RoomId, (int)WallPanelType.Inside, true);

            await Panel.LaunchAsync();

            await Panel.WaitForPageAsync<RoomPanelLockPage>();
            Assert.Equal(Seed.ProjectId, ProjectData.Global.Project.Id);
            Assert.Equal("Room 101", App.Zone.Name);
            // The lock page reached, and App.PanelType, both come from the panel type stored in
            // the saved login.
            Assert.Equal(WallPanelType.Inside, App.PanelType);
        }

        [Fact]
        public Task RefusedSavedTokenLeadsToSetupAndForgetsTheLogin() => OwnProcess.RunAsync(RefusedToken);

        private static async Task RefusedToken()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.PanelTokenAsync(site);
            await DbHelper.RefreshDbToken(token, Seed.ProjectId, Seed.RoomId, (int)WallPanelType.Inside, true);
            await DbHelper.RefreshTokenStorage(token.Id.ToString(), token.Secret, site.Hostname);
            // The token is deleted on the server after being saved locally, so the credentials the
            // app finds at launch are refused.
            await Seed.WebClientFor(token).AppTokensClient.DeleteTokenAsync(token);

            await Panel.LaunchAsync();

            await Panel.WaitForPageAsync<SetupPage>();
            Assert.Null(await DbHelper.Connection.Table<Login>().FirstOrDefaultAsync());
            // After the refusal, SecureStorage holds an empty string under "token" rather than
            // having no value.
            Assert.Equal(string.Empty, await SecureStorage.GetAsync("token"));
        }

        [Fact]
        public Task SetupFindsTheServerThroughTheControllerAndLogsThePanelIn() => OwnProcess.RunAsync(Setup);

        private static async Task Setup()
        {
            await using var site = await SiteHost.StartAsync();
            // Only the panel's MAC is known before launch, so setup has to obtain the token and
            // the login itself; the lock page wait allows 90 seconds.
            await SecureStorage.SetAsync("deviceid_mac", Seed.PanelMac);

            await Panel.LaunchAsync();

            await Panel.WaitForPageAsync<RoomPanelLockPage>(90);
            var login = await DbHelper.Connection.Table<Login>().FirstAsync();
            // Comparing tuples checks all four saved fields at once; a login made by setup is
            // expected to have IsModule set to true.
            Assert.Equal((Seed.ProjectId, Seed.RoomId, (int)WallPanelType.Inside, true), (login.ProjectId, login.ZoneId, login.PanelType, login.IsModule));
            // The stored "token" is the Login row's Id as text, and "server" is the site's
            // hostname.
            Assert.Equal(login.Id.ToString(), await SecureStorage.GetAsync("token"));
            Assert.Equal(site.Hostname, await SecureStorage.GetAsync("server"));
        }

        [Fact]
        public Task SetupOfAnUnknownPanelReportsItNeverReceivedATokenAndRetries() => OwnProcess.RunAsync(UnknownPanel);

        private static async Task UnknownPanel()
        {
            await using var site = await SiteHost.StartAsync();
            // A MAC other than Seed.PanelMac, for which setup is expected to end in the
            // PanelNeverReceivedToken state.
            await SecureStorage.SetAsync("deviceid_mac", "02:00:00:00:00:99");

            await Panel.LaunchAsync();

            var setup = (SetupViewModel)(await Panel.WaitForPageAsync<SetupPage>()).BindingContext;
            await Seed.Eventually(() => setup.CurrentState == AppResources.PanelNeverReceivedToken, 90);
            Assert.Equal(AppResources.PanelNeverReceivedTokenText, setup.Instructions);
            // In this state setup schedules its next try in one minute.
            Assert.Equal(1, setup.RetryMinutes);
        }

        [Fact]
        public Task SetupReusesTheStoredTokenOfTheSameServerAndReportsOneItLost() => OwnProcess.RunAsync(IssuedToken);

        private static async Task IssuedToken()
        {
            await using var site = await SiteHost.StartAsync();
            await SecureStorage.SetAsync("deviceid_mac", Seed.PanelMac);
            var token = await Seed.PanelTokenAsync(site);

            // A valid token is stored under a different server name, so setup reports that it
            // received a token but the login failed.
            await DbHelper.RefreshTokenStorage(token.Id.ToString(), token.Secret, "another-server:5443");
            await Panel.LaunchAsync();

            var setup = (SetupViewModel)(await Panel.WaitForPageAsync<SetupPage>()).BindingContext;
            await Seed.Eventually(() => setup.CurrentState == AppResources.PanelReceivedTokenLoginFailed, 90);
            Assert.Equal(AppResources.PanelReceivedTokenLoginFailedText, setup.Instructions);

            await DbHelper.RefreshTokenStorage(token.Id.ToString(), token.Secret, site.Hostname);
            // Once the token is stored again under the site's own hostname, running
            // ViewSetupPageCommand starts setup again, and this time it reaches the lock page.
            await Panel.ExecuteAsync(setup.ViewSetupPageCommand);
            await Panel.WaitForPageAsync<RoomPanelLockPage>(90);
        }

        [Fact]
        public Task ManualLoginChoosesProjectZoneAndPanelType() => OwnProcess.RunAsync(ManualLogin);

        private static async Task ManualLogin()
        {
            await using var site = await SiteHost.StartAsync();
            await Panel.LaunchAsync();
            await Panel.WaitForPageAsync<SetupPage>();
            var login = await Panel.OnMainThread(() => new LoginViewModel { Hostname = site.Hostname, Username = "nurse", Password = "wrong", Sitename = "Solbakken" });
            var picker = await Panel.OnMainThread(() => new Picker());

            // The Picker is passed as the LoginCommand parameter; with the wrong password the
            // command opens a refusal dialog.
            await Panel.ExecuteAsync(login.LoginCommand, picker);
            var refusal = await Panel.WaitForDialogAsync();
            Assert.Equal((AppResources.LoginFail, AppResources.LoginFailUserPassText), (refusal.Title, refusal.Message));
            // The refusal dialog is dismissed with its negative button before the next attempt.
            await Panel.OnMainThread(refusal.ClickNegative);

            login.Password = "nurse-pass";
            await Panel.ExecuteAsync(login.LoginCommand, picker);
            await Seed.Eventually(() => login.Projects?.Any() == true);
            login.SelectedProject = login.Projects.Single(p => p.Id == Seed.ProjectId);
            // OnMainThread returns a task that wraps the task from OnProjectSelected. The outer
            // await gets that inner task, and the inner await waits for the selection to finish.
            await await Panel.OnMainThread(() => login.OnProjectSelected(picker));
            login.SelectedZone = login.Zones.Single(z => z.Id == Seed.RoomId);
            // Choosing the Inside type is the step that completes the login and opens the lock
            // page.
            await await Panel.OnMainThread(() => login.OnTypeSelected(AppResources.Inside));

            await Panel.WaitForPageAsync<RoomPanelLockPage>();
            var saved = await DbHelper.Connection.Table<Login>().FirstAsync();
            // Unlike a login made by setup, a manual login is saved with IsModule set to false.
            Assert.Equal((Seed.ProjectId, Seed.RoomId, (int)WallPanelType.Inside, false), (saved.ProjectId, saved.ZoneId, saved.PanelType, saved.IsModule));
        }

        [Fact]
        public Task LogOffDeletesTheTokenAndTheSavedLogin() => OwnProcess.RunAsync(LogOff);

        private static async Task LogOff()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.PanelTokenAsync(site);
            await DbHelper.RefreshDbToken(token, Seed.ProjectId, Seed.RoomId, (int)WallPanelType.Inside, true);
            await Panel.LaunchAsync();
            var settings = await Panel.OpenSettingsAsync(await Panel.WaitForPageAsync<RoomPanelLockPage>());

            await Panel.ExecuteAsync(settings.LogOffCommand);
            // Log off asks for confirmation; the positive button goes ahead.
            await Panel.OnMainThread((await Panel.WaitForDialogAsync()).ClickPositive);

            await Panel.WaitForPageAsync<SetupPage>();
            Assert.Null(await DbHelper.Connection.Table<Login>().FirstOrDefaultAsync());
            // The token has been revoked on the server, so a request made with it now fails with
            // 401.
            var refused = await Assert.ThrowsAsync<ApiException>(() => Seed.WebClientFor(token).AppClientsClient.GetClientDeviceDetailsAsync("configuration", "self"));
            Assert.Equal(401, refused.StatusCode);
        }
    }
}
