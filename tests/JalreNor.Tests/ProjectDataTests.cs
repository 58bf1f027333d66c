/*
 * Tests how ProjectData.Global rehashes against the Site. A shared helper loads the project with a
 * panel token and opens a traffic-server link as a WallPanelG2 client for the room. It then
 * changes the project's preferences with a user token and waits for RehashingCompleted. Two tests
 * differ only in DontReloadProjectOnRehash; the third deletes the token so that the rehash fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>Project load and rehash against the Site.</summary>
    [Collection("Site")]
    public class ProjectDataTests
    {
        /// <summary>
        /// The panel's project loaded and its traffic-server link up; then a user changes the
        /// project's preferences on the Site, which sends PROJECT_MODIFIED.
        /// </summary>
        private static async Task<(Project Before, ProjectData Data)> RehashAfterAChangeAsync(SiteHost site, bool dontReload)
        {
            // Loading sets ProjectData.Global to a new instance, so data below is that instance
            // and the handlers attach to it.
            var before = await Seed.LoadProjectDataAsync(await Seed.PanelTokenAsync(site));
            var data = ProjectData.Global;
            // This flag is set before the change is made, so the rehash that follows uses the
            // chosen mode.
            data.DontReloadProjectOnRehash = dontReload;
            var rehashed = new TaskCompletionSource();
            // TrySetResult lets the event fire more than once without throwing.
            data.RehashingCompleted += (s, e) => rehashed.TrySetResult();
            var linked = new TaskCompletionSource();
            // The link is disposed when the helper returns, after the rehash has completed.
            using var ts = new TrafficServerClient(before.Controller.TrafficServerHostAddress, clientType: ClientType.WallPanelG2, zoneId: Seed.RoomId);
            ts.ConnectionAnnouncement += (s, e) => linked.TrySetResult();
            // The preference change is made only after ConnectionAnnouncement, so the link exists
            // when the Site sends its notice. WaitAsync throws TimeoutException after 10 s if the
            // link never comes up.
            await linked.Task.WaitAsync(TimeSpan.FromSeconds(10));

            await new WebClient(site.Hostname).UpdatePreferencesAsync(await Seed.UserTokenAsync(site), Seed.ProjectId, new ProjectPreferences { LoggingEnabled = true });
            await rehashed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return (before, data);
        }

        [Fact]
        public async Task ProjectModifiedOnTheTrafficServerReloadsTheProject()
        {
            await using var site = await SiteHost.StartAsync();
            var (before, data) = await RehashAfterAChangeAsync(site, dontReload: false);

            var room = before.Zones[Seed.RoomId];
            Assert.Equal("Solbakken", before.Zone.Name);
            Assert.Same(before.Zone, room.Parent);
            // The project zone's children in order: both rooms, then the favorite zone.
            Assert.Equal(new[] { "Room 101", "Room 102", "favorite" }, before.Zone.Children.Select(z => z.Name));
            Assert.Equal(21, room.ControllerObjects.Count());
            Assert.Equal("Room 101 camera", room.Cameras.Single().Name);
            Assert.Null(before.Preferences.LoggingEnabled);
            // A reload replaces the Project instance, so before still shows null LoggingEnabled
            // while the new one shows true.
            Assert.NotSame(before, data.Project);
            Assert.True(data.Project.Preferences.LoggingEnabled);
        }

        [Fact]
        public async Task RehashWithoutReloadKeepsTheProjectAndTakesTheNewTimestamp()
        {
            await using var site = await SiteHost.StartAsync();
            var (before, data) = await RehashAfterAChangeAsync(site, dontReload: true);

            Assert.Same(before, data.Project);
            Assert.Null(data.Project.Preferences.LoggingEnabled);
            // The project is kept, but its timestamp follows the Site's LastModifiedTimeUtc to
            // within 1 ms.
            Assert.Equal(site.Store.Project(Seed.ProjectId).LastModifiedTimeUtc, data.ProjectModifiedTimestamp, TimeSpan.FromMilliseconds(1));
        }

        [Fact]
        public async Task FailedRehashKeepsTheProjectAndStillCompletes()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.PanelTokenAsync(site);
            var project = await Seed.LoadProjectDataAsync(token);
            // With the panel token deleted, the rehash's request fails with 401.
            await Seed.WebClientFor(token).AppTokensClient.DeleteTokenAsync(token);
            var seen = new List<object>();
            // Both handlers append to seen, so their order of firing is recorded.
            ProjectData.Global.RehashingFailed += (s, e) => seen.Add(e.Exception);
            ProjectData.Global.RehashingCompleted += (s, e) => seen.Add("completed");

            await ProjectData.Global.RehashAsync(new ProjectModifiedEventArgs(DateTime.MinValue));

            // RehashingFailed carries the ApiException and comes first; RehashingCompleted still
            // follows, and the loaded project stays in place.
            Assert.Equal(401, Assert.IsType<ApiException>(seen[0]).StatusCode);
            Assert.Equal("completed", seen[1]);
            Assert.Same(project, ProjectData.Global.Project);
        }
    }
}
