/*
 * Covers the WebClient calls beyond the app's main flow, one resource per test, each against its
 * own Site started and disposed within the test. Tests either use a bare WebClient on the Site's
 * host name, passing the token to each wrapper method, or use Seed.WebClientFor(token) with its
 * generated sub-clients, which take a CancellationToken. Written state is checked in one of two
 * ways: through a later read call, or directly in site.Store.Documents, which is keyed by resource
 * path. Some inputs are put straight into site.Store before the client reads them. Refusals are
 * captured with Assert.ThrowsAsync, and their status codes are compared at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>The cloud API calls beyond the app's own, one test per resource, against the Site.</summary>
    [Collection("Site")]
    public class WebClientTests
    {
        /// <summary>
        /// A shorthand that keeps the sub-client calls, which all take a CancellationToken, on one
        /// line.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;

        /// <summary>
        /// Pairs the token with the only project of its site. Single throws if the site has none or
        /// several, so every test using this helper relies on one seeded project.
        /// </summary>
        private static async Task<(Token, Project)> ProjectOfAsync(WebClient web, Token token) =>
            (token, (await web.GetProjectsAsync(token, token.Site)).Single());

        /// <summary>
        /// Copies the response stream from its current position into memory so it can be compared
        /// byte for byte with files on disk. The caller still owns the FileResponse and disposes it
        /// through its using.
        /// </summary>
        private static byte[] Bytes(FileResponse file)
        {
            using var copy = new MemoryStream();
            file.Stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>
        /// The updates run in order, and the password change to "new-pass" makes the second change,
        /// which still gives the old password, fail with 400. A fresh sign-in with the new password
        /// proves the change was kept. Only six of the updated fields are read back; the city and
        /// country are not checked.
        /// </summary>
        [Fact]
        public async Task UserDetailsFollowTheUpdatesAndResidenciesTheZones()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            using var web = new WebClient(site.Hostname);

            await web.UpdateNameAsync("Nora N. Nurse", token);
            await web.UpdateEmailAsync("nora@care.example", token);
            await web.UpdatePhoneNumberAsync("+4700000009", token, "1234");
            await web.UpdateBillingAddressAsync("Bakkeveien 2", "Oppgang B", "0002", "Oslo", "NO", token);
            await web.UpdatePasswordAsync("nurse-pass", "new-pass", token);
            var wrongOld = await Assert.ThrowsAsync<ApiException>(() => web.UpdatePasswordAsync("nurse-pass", "other", token));
            var details = await web.GetUserDetailsAsync(token);
            // Residencies are keyed by zone id, and Item2 holds the zone's name.
            var residencies = await web.GetResidenciesAsync(await Seed.ResidentTokenAsync(site));

            Assert.Equal(new[] { "Nora N. Nurse", "nora@care.example", "+4700000009", "Bakkeveien 2", "Oppgang B", "0002" },
                new[] { "NameKey", "EmailAddressKey", "PhoneNumberKey", "AddressLine1Key", "AddressLine2Key", "PostalCodeKey" }.Select(k => details[k]));
            Assert.Equal(400, wrongOld.StatusCode);
            Assert.NotNull(await Seed.UserTokenAsync(site, password: "new-pass"));
            Assert.Equal("Room 101", residencies[Seed.RoomId].Item2);
        }

        /// <summary>
        /// Updating the same resident's roles twice still leaves one role entry, so an update does
        /// not add a duplicate. Two invitations are created and the one with id 1 is deleted,
        /// leaving one. Deleting id 1 again returns 404. The test relies on a fresh Site numbering
        /// invitations from 1.
        /// </summary>
        [Fact]
        public async Task ProjectRolesAndInvitationsAreKeptOnTheProject()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = new WebClient(site.Hostname);
            var (token, project) = await ProjectOfAsync(web, await Seed.UserTokenAsync(site));

            await web.UpdateUserProjectRolesAsync(token, project.Id, Seed.ResidentId, new UpdateUserProjectRolesRequest());
            await web.UpdateUserProjectRolesAsync(token, project.Id, Seed.ResidentId, new UpdateUserProjectRolesRequest());
            await web.CreateUserInvitationAsync(token, project.Id, new CreateProjectInvitationRequest());
            await web.CreateUserInvitationAsync(token, project.Id, new CreateProjectInvitationRequest());
            await web.DeleteUserInvitationAsync(token, project.Id, 1);
            var gone = await Assert.ThrowsAsync<ApiException>(() => web.DeleteUserInvitationAsync(token, project.Id, 1));

            Assert.Single(await web.GetUsersProjectRolesAsync(token, project.Id));
            Assert.Single(await web.GetUserInvitationsAsync(token, project));
            Assert.Equal(404, gone.StatusCode);
        }

        /// <summary>
        /// Two "Door" events are put straight into the store, but the test expects only one back,
        /// the later "Opened" one. Its Timestamp must equal the stored UTC time converted to
        /// Europe/Oslo time. The preferences are read from the project object after
        /// GetProjectDetailsAsync, not from the update call.
        /// </summary>
        [Fact]
        public async Task ProjectFilesPreferencesMetricsAndEventsComeFromTheSite()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = new WebClient(site.Hostname);
            var (token, project) = await ProjectOfAsync(web, await Seed.UserTokenAsync(site));
            site.Store.AddProjectEvent(Seed.ProjectId, "Door", "Closed");
            var stored = site.Store.AddProjectEvent(Seed.ProjectId, "Door", "Opened");

            await web.UpdatePreferencesAsync(token, project.Id, new ProjectPreferences { LoggingEnabled = true, AdaptiveHeatingEnabled = false });
            await web.GetProjectDetailsAsync(token, project);
            // The fourth argument differs from the missing-file call below, which passes null.
            using var gui = await web.GetProjectFileAsync(token, project, "gui.zip", Guid.NewGuid().ToString());
            var missing = await Assert.ThrowsAsync<ApiException>(() => web.GetProjectFileAsync(token, project, "plan.pdf", null));
            var metrics = await web.GetMetricsAsync(token, project);
            // One metric id is requested, and one value is expected back.
            var values = await web.GetMetricsValuesAsync(token, project, new WebClient.GetMetricsValuesRequest { Metrics = new List<Guid> { Guid.NewGuid() } });
            var events = await web.GetProjectEventsAsync(token, project, None);

            Assert.Equal((true, false), (project.Preferences.LoggingEnabled, project.Preferences.AdaptiveHeatingEnabled));
            Assert.Equal("gui.json", new ZipArchive(gui.Stream).Entries.Single().Name);
            Assert.Equal(404, missing.StatusCode);
            Assert.Equal((1, 1), (metrics.Count, values.Count));
            // This lookup by an IANA id needs IANA zone data on the machine running the tests.
            var oslo = TimeZoneInfo.FindSystemTimeZoneById("Europe/Oslo");
            Assert.Equal(("Door", "Opened", TimeZoneInfo.ConvertTimeFromUtc(stored.Value<DateTime>("TimestampUtc"), oslo)),
                (events.Single().Subject, events.Single().Text, events.Single().Timestamp));
        }

        /// <summary>
        /// The residents list is read before any change. The invitation list is read once after
        /// creating and again after deleting id 1, so it moves from one entry to none. After
        /// DeleteResidentUserAsync, the resident's own token sees no residencies left.
        /// </summary>
        [Fact]
        public async Task ZoneResidentsNotificationsAndInvitationsAreKeptOnTheZone()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            using var web = new WebClient(site.Hostname);

            var residents = await web.GetUsersZoneRolesAsync(token, Seed.RoomId);
            await web.UpdateResidentsEventNotificationAsync(token, Seed.RoomId, new UpdateZoneResidentEventNotificationRequest());
            await web.CreateUserInvitationZonesAsync(token, Seed.RoomId, new CreateResidenceInvitationRequest());
            var invited = await web.GetUserInvitationsZonesAsync(token, Seed.RoomId);
            await web.DeleteUserInvitationZonesAsync(token, Seed.RoomId, 1);
            await web.DeleteResidentUserAsync(token, Seed.RoomId, Seed.ResidentId);

            Assert.Equal(("Ruth Resident", UserResidenceRole.Resident), (residents.Single().Name, residents.Single().ResidenceRole));
            Assert.Single(await web.GetResidentsEventNotificationsAsync(token, Seed.RoomId));
            Assert.Single(invited);
            Assert.Empty(await web.GetUserInvitationsZonesAsync(token, Seed.RoomId));
            Assert.Empty(await web.GetResidenciesAsync(await Seed.ResidentTokenAsync(site)));
        }

        /// <summary>
        /// Expected bytes are read from the files folder under the store's BaseDirectory. The zip
        /// of all pictures must list camera-1 and camera-2 in that order. "last" must return
        /// camera-2's bytes, and the thumbnail of camera-1 must equal that file unchanged. A
        /// picture that does not exist returns 404.
        /// </summary>
        [Fact]
        public async Task CameraPicturesComeFromTheSite()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            using var web = new WebClient(site.Hostname);
            var camera = Seed.CameraId.ToString();
            byte[] Picture(string name) => File.ReadAllBytes(Path.Combine(site.Store.BaseDirectory, "files", name));

            using var all = await web.GetPicturesAsync(token, camera);
            using var last = await web.GetPictureAsync(token, camera, "last");
            using var thumbnail = await web.GetPictureThumbnailAsync(token, camera, "camera-1.png");
            // The range runs from 2000 to a day past now in UTC, and only a non-null answer is
            // asserted.
            var list = await web.GetPictureListAsync(token, camera, new DateTime(2000, 1, 1), DateTime.UtcNow.AddDays(1));
            var none = await Assert.ThrowsAsync<ApiException>(() => web.GetPictureAsync(token, camera, "camera-9.png"));

            Assert.Equal(new[] { "camera-1.png", "camera-2.png" }, new ZipArchive(all.Stream).Entries.Select(e => e.Name));
            Assert.Equal(Picture("camera-2.png"), Bytes(last));
            Assert.Equal(Picture("camera-1.png"), Bytes(thumbnail));
            Assert.NotNull(list);
            Assert.Equal(404, none.StatusCode);
        }

        /// <summary>
        /// The controller is found by its MAC, and its id then drives the firmware calls. An update
        /// to "9.9.9" is refused with 400, and an unknown MAC returns 404.
        /// </summary>
        [Fact]
        public async Task ControllerDetailsAndFirmwareAdviceComeFromTheSite()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            using var web = new WebClient(site.Hostname);

            var details = await web.GetControllerDetailsAsync(token, "B8:27:EB:00:00:10");
            var firmware = await web.GetFirmwareAsync(token, details.ControllerId.ToString());
            var refused = await Assert.ThrowsAsync<ApiException>(() => web.UpdateFirmwareAsync(token, details.ControllerId.ToString(), "9.9.9"));
            var unknown = await Assert.ThrowsAsync<ApiException>(() => web.GetControllerDetailsAsync(token, "00:11:22:33:44:55"));

            Assert.Equal(Seed.ControllerId, details.ControllerId);
            Assert.Equal(("4.3.0", FirmwareUpdateAdvice.Recommended, FirmwareUpdateState.NotStarted), (firmware.AvailableVersion, firmware.UpdateAdvice, firmware.UpdateStatus.State));
            Assert.Equal((400, 404), (refused.StatusCode, unknown.StatusCode));
        }

        /// <summary>
        /// With no options and no products, adding "basic" returns 404.
        /// GetProjectLicenseExpireTimeAsync writes into project.Controller.LicenseExpireTimeLocal,
        /// which is why that property is read after each call. It is null before the trial starts.
        /// A second trial start returns 400.
        /// </summary>
        [Fact]
        public async Task AccountIsUnpaidUntilItsOwnTrialStarts()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = new WebClient(site.Hostname);
            var (token, project) = await ProjectOfAsync(web, await Seed.UserTokenAsync(site));

            var options = await web.GetSubscriptionOptionsAsync(token, project.Id);
            var products = await project.Controller.GetSubscriptionProducts(project.Id, token);
            var noProduct = await Assert.ThrowsAsync<ApiException>(() => web.AddSubscriptionAsync(token, project.Id, "basic"));
            await web.GetProjectLicenseExpireTimeAsync(token, project);
            var unpaid = project.Controller.LicenseExpireTimeLocal;
            await web.StartTrialSubscriptionAsync(token, project.Id);
            var again = await Assert.ThrowsAsync<ApiException>(() => web.StartTrialSubscriptionAsync(token, project.Id));
            await web.GetProjectLicenseExpireTimeAsync(token, project);

            Assert.Empty(options);
            Assert.Empty(products);
            Assert.Null(unpaid);
            Assert.Equal((404, 400), (noProduct.StatusCode, again.StatusCode));
            // A 30-day expiry checked a moment later gives about 29.99 days, so the range 29 to 30
            // tolerates the time the test takes.
            Assert.InRange((project.Controller.LicenseExpireTimeLocal.Value - DateTime.Now).TotalDays, 29, 30);
        }

        /// <summary>
        /// The SIP registration names the device by the panel's client id and gives the port as a
        /// string. The configuration shows SIP enabled after registering and disabled after
        /// unregistering, and unregistering again returns 404. The push handle is checked in the
        /// store under the client's pushnotification path, at the empty key, first entry.
        /// </summary>
        [Fact]
        public async Task PanelsSipRegistrationShowsInItsConfigurationAndItsPushHandleIsKept()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.PanelTokenAsync(site);
            using var web = new WebClient(site.Hostname);

            var sip = await web.RegisterForSipAsync(token);
            var registered = await web.GetClientConfigurationAsync(token);
            await web.UnregisterFromSipAsync(token);
            var unregistered = await web.GetClientConfigurationAsync(token);
            var again = await Assert.ThrowsAsync<ApiException>(() => web.UnregisterFromSipAsync(token));
            await web.RegisterPushNotificationAsync("push-handle-1", token);

            Assert.Equal((Seed.PanelClientId.ToString(), "127.0.0.1", "5060"), (sip.DeviceName, sip.SipServerHost, sip.SipServerPort));
            Assert.Equal((true, false, "WallPanelG2"), (registered.SipServerConfig.Enabled, unregistered.SipServerConfig.Enabled, registered.TelemetryConfig.ComponentName));
            Assert.Equal(404, again.StatusCode);
            Assert.Equal("push-handle-1", site.Store.Documents["v1/clients/" + Seed.PanelClientId + "/pushnotification"][string.Empty][0].Value<string>("Handle"));
        }

        [Fact]
        public async Task SiteListsTheDevicesOfItsProjects()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = Seed.WebClientFor(await Seed.UserTokenAsync(site));

            var details = await web.AppSitesClient.GetSiteDetailsAsync(None);
            // Page 1 with size 20 holds both seeded devices, and their order is asserted.
            var devices = await web.AppSitesClient.GetDevicesAsync(null, null, null, 1, 20, None);
            var zones = await web.AppSitesClient.GetZonesAsync(null, null, None);

            Assert.NotNull(details);
            Assert.NotNull(zones);
            Assert.Equal(new[] { "Room 101 thermostat", "Room 101 camera" }, devices.Devices.Select(d => d.Name));
        }

        /// <summary>
        /// The event is put straight into the store so that its EventId is known. A journal entry
        /// on it adds exactly one document under that event's journal path. An unknown event id
        /// returns 404. The journal config is empty, and the three read calls are only required to
        /// answer.
        /// </summary>
        [Fact]
        public async Task JournalEntriesAreKeptForKnownEvents()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = Seed.WebClientFor(await Seed.UserTokenAsync(site));
            var eventId = Guid.Parse(site.Store.AddProjectEvent(Seed.ProjectId, "ZoneAlarmState", "Assistance").Value<string>("EventId"));

            await web.AppEventsClient.CreateJournalEntryAsync(eventId, new CreateEventJournalEntryRequest(), None);
            var unknown = await Assert.ThrowsAsync<ApiException>(() => web.AppEventsClient.CreateJournalEntryAsync(Guid.NewGuid(), new CreateEventJournalEntryRequest(), None));
            var config = await web.AppEventsClient.GetJournalConfigAsync(None);
            var history = await web.AppEventsClient.GetSiteHistoricEventsAsync(null, null, None);
            var active = await web.AppEventsClient.GetActiveEventsAsync(null, None);
            var details = await web.AppEventsClient.GetEventDetailsAsync(eventId, null, None);

            Assert.Single(site.Store.Documents["events/" + eventId + "/journal"]);
            Assert.Equal(404, unknown.StatusCode);
            Assert.Empty(config);
            Assert.All(new object[] { history, active, details }, Assert.NotNull);
        }

        /// <summary>
        /// The phone call's stored document is read from the store before the call is ended. Ending
        /// it a second time returns 404. The SIP session must echo the two device identifiers and
        /// report both audio out and video out as disabled.
        /// </summary>
        [Fact]
        public async Task CallsAreKeptUntilEndedAndSipSessionsAsAsked()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = Seed.WebClientFor(await Seed.UserTokenAsync(site));
            var option = new CallOption { Categories = new List<CallCategory>(), TargetId = Seed.ResidentId, TargetCanSendAudio = true, TargetCanSendVideo = false };

            var call = await web.AppCallsClient.CreatePhoneCallAsync(option, "+4712345678", None);
            var stored = site.Store.Documents["calls"][call.CallId.ToString()];
            await web.AppCallsClient.DeleteCallAsync(call.CallId, None);
            var ended = await Assert.ThrowsAsync<ApiException>(() => web.AppCallsClient.DeleteCallAsync(call.CallId, None));
            var session = await web.AppSipCallsClient.CreateSipSessionAsync(option, default, "panel-101", "nurse-phone", None, enableAudioOut: false);

            Assert.Equal(("+4712345678", Seed.ResidentId.ToString()), (stored.Value<string>("PhoneNumber"), stored.Value<string>("TargetId")));
            Assert.Equal(404, ended.StatusCode);
            Assert.Equal(("panel-101", "nurse-phone", false, false), (session.FromSipDeviceIdentifier, session.ToSipDeviceIdentifier, session.EnableAudioOut, session.EnableVideoOut));
        }

        /// <summary>
        /// Documentation needs no token, so it uses a signed-out client. A language the Site has no
        /// text for returns 404 rather than another language's text.
        /// </summary>
        [Fact]
        public async Task TrafficServersAndDocumentationComeFromTheSite()
        {
            await using var site = await SiteHost.StartAsync();
            using var web = Seed.WebClientFor(await Seed.UserTokenAsync(site));
            using var signedOut = new WebClient(site.Hostname);

            var servers = await web.AppTrafficServersClient.GetTrafficServerListAsync(null, None);
            var privacy = await signedOut.DocumentationAsync("privacy", "en");
            var missing = await Assert.ThrowsAsync<ApiException>(() => signedOut.DocumentationAsync("privacy", "de"));

            Assert.NotNull(servers);
            Assert.Equal("Privacy: the room's panel keeps no personal data.", privacy);
            Assert.Equal(404, missing.StatusCode);
        }
    }
}
