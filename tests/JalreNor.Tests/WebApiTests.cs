/*
 * Drives the app's cloud calls end to end against a Site that each test starts for itself and
 * disposes through await using when it returns. A test gets a user or panel token from Seed, then
 * calls either Seed.WebClientFor(token) and its generated sub-clients, or a bare WebClient whose
 * wrapper methods take the token on each call. Refusals are caught first with Assert.ThrowsAsync,
 * and their ApiException status codes are checked with the other results at the end. The xUnit
 * "Site" collection keeps these tests from running in parallel with the other classes in that
 * collection.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>The cloud API calls against the Site.</summary>
    [Collection("Site")]
    public class WebApiTests
    {
        [Fact]
        public async Task UserSignsInAndLoadsTheRoomOfHisProject()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            using var web = Seed.WebClientFor(token);

            // Single throws unless the token's site has exactly one project, so the seeded data
            // must hold exactly one.
            var project = (await web.AppUsersClient.GetProjectsAsync(token.Site)).Single();
            // The call's return value is discarded, so the assertions below read what ends up on
            // the project object passed in.
            await web.AppProjectsClient.GetProjectDetailsAsync(project, Seed.RoomId);
            var zone = await web.AppZonesClient.GetZoneDetailsAsync(Seed.RoomId, string.Empty, CancellationToken.None);

            Assert.Equal(Seed.ProjectId, project.Id);
            Assert.Equal("127.0.0.1", project.Controller.PublicIp);
            // The order is asserted as well as the names, so any change in the order the room's
            // controller objects come back fails this test. The room holds seven Alarm objects,
            // and the project-wide alarm list below also has seven entries.
            Assert.Equal(new[] { "OnOffSwitch", "Dimmer", "Blinds", "Thermostat", "ThermostatModus", "ThermostatModusSettings", "RoomState", "Alarm",
                    "RoomLightModus", "AirFlowModus", "Alarm", "Alarm", "Alarm", "Alarm", "DefaultSetting", "Alarm", "Alarm",
                    "LightScheduler", "ThermostatScheduler", "UniversalScheduler", "UBlindsScheduler" },
                project.Zones[Seed.RoomId].ControllerObjects.Select(o => o.GetType().Name));
            Assert.Equal(new[] { AlarmType.PatientSignalAlarmState, AlarmType.PatientSignalAlarmPresent, AlarmType.PatientSignalAlarmNormal,
                    AlarmType.PatientSignalAlarmAssistance, AlarmType.PatientSignalAlarmEmergency, AlarmType.NormalAlarmState, AlarmType.NormalAlarmState },
                project.ControllerObjects.OfType<Alarm>().Select(a => a.AlarmType));
            Assert.Equal("Room 101", zone.Name);
        }

        /// <summary>
        /// A MAC the Site does not know is refused with 401. The known panel gets its token on the
        /// first request and a 400 on the second. The issued token then reads its device's wall
        /// panel settings, and sees exactly one project even though the site argument is empty.
        /// </summary>
        [Fact]
        public async Task PanelTokenIsIssuedOnceToAKnownMac()
        {
            await using var site = await SiteHost.StartAsync();

            var unknown = await Assert.ThrowsAsync<ApiException>(() => Seed.PanelTokenAsync(site, "02:00:00:00:00:99"));
            var token = await Seed.PanelTokenAsync(site);
            var again = await Assert.ThrowsAsync<ApiException>(() => Seed.PanelTokenAsync(site));
            using var web = Seed.WebClientFor(token);
            var device = await web.AppClientsClient.GetClientDeviceDetailsAsync();
            var projects = await web.AppUsersClient.GetProjectsAsync(string.Empty);

            Assert.Equal(401, unknown.StatusCode);
            Assert.Equal(400, again.StatusCode);
            Assert.Contains("Client device already has a token", again.Response);
            Assert.Equal(WallPanelType.Inside, device.WallPanelConfig.PanelType);
            Assert.Equal(Seed.ProjectId, device.WallPanelConfig.ProjectId);
            Assert.Equal(Seed.RoomId, device.ZoneId);
            Assert.Equal(Seed.ProjectId, projects.Single().Id);
        }

        /// <summary>
        /// The client here is built on the bare host name, so the token travels with each wrapper
        /// call. After DeleteTokenAsync the same token is refused with 401, and the counter shows
        /// InvalidToken fired exactly once for that refusal.
        /// </summary>
        [Fact]
        public async Task WrongPasswordAndDeletedTokenAreRefused()
        {
            await using var site = await SiteHost.StartAsync();
            var wrong = await Assert.ThrowsAsync<ApiException>(() => Seed.UserTokenAsync(site, password: "guess"));
            var token = await Seed.UserTokenAsync(site);
            using var web = new WebClient(site.Hostname);
            var invalidTokens = 0;
            web.InvalidToken += () => invalidTokens++;

            await web.AppTokensClient.DeleteTokenAsync(token);
            var refused = await Assert.ThrowsAsync<ApiException>(() => web.GetProjectsAsync(token, token.Site));

            Assert.Equal(401, wrong.StatusCode);
            Assert.Equal(401, refused.StatusCode);
            Assert.Equal(1, invalidTokens);
        }

        /// <summary>
        /// The panel is first offered 2.0.0, and the downloaded file's length must match
        /// FileSizeBytes. After the panel reports 2.0.0 as its version, no update is offered. A
        /// user token of client type "Veltelio" has no release at all, and the Site's 204 for that
        /// case reaches the caller as an ApiException.
        /// </summary>
        [Fact]
        public async Task SoftwareUpdateIsOfferedOnlyForANewerVersion()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.PanelTokenAsync(site);
            using var web = Seed.WebClientFor(token);

            var offered = await web.GetSoftwareUpdateAsync(token);
            var file = await new HttpClient().GetByteArrayAsync(offered.UpdateUrl);
            await web.ReportStatusAsync(new ReportStatusRequest { ClientVersion = "2.0.0" }, token);
            var current = await web.GetSoftwareUpdateAsync(token);
            var noRelease = await Assert.ThrowsAsync<ApiException>(async () => await web.GetSoftwareUpdateAsync(await Seed.UserTokenAsync(site, clientType: "Veltelio")));

            Assert.True(offered.ShouldUpdate);
            Assert.Equal("2.0.0", offered.LatestVersion);
            Assert.Equal(offered.FileSizeBytes, file.Length);
            Assert.False(current.ShouldUpdate);
            Assert.Equal(204, noRelease.StatusCode);
        }
    }
}
