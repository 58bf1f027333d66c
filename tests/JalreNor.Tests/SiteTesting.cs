/*
 * Shared test setup for the Site tests. SiteCollection puts every class in the "Site" collection
 * into one sequential run. Seed holds the seeded ids and makes tokens and WebClients as the app
 * does. Its LoadProjectDataAsync fills ProjectData.Global, and Eventually polls a condition until
 * it holds or a time limit passes. MonitorRecorder counts connection callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>Tests against the Site on its fixed ports run one at a time.</summary>
    [CollectionDefinition("Site", DisableParallelization = true)]
    public class SiteCollection
    {
    }

    /// <summary>The seed's ids and the calls that start a client the way the app does.</summary>
    internal static class Seed
    {
        /// <summary>
        /// Ids of the seeded project, room, panel client, resident, controller and camera; the
        /// tests compare these with what the Site returns.
        /// </summary>
        public static readonly Guid ProjectId = Guid.Parse("b0000000-0000-4000-8000-000000000001");
        public static readonly Guid RoomId = Guid.Parse("c0000000-0000-4000-8000-000000000101");
        public static readonly Guid PanelClientId = Guid.Parse("f0000000-0000-4000-8000-000000000001");
        public static readonly Guid ResidentId = Guid.Parse("a0000000-0000-4000-8000-000000000002");
        public static readonly Guid ControllerId = Guid.Parse("e0000000-0000-4000-8000-000000000001");
        public static readonly Guid CameraId = Guid.Parse("d0000000-0000-4000-8000-000000000002");
        /// <summary>
        /// The default panel MAC, used when a test does not pass its own.
        /// </summary>
        public const string PanelMac = "02:00:00:00:00:01";

        /// <summary>
        /// By default this logs in the nurse account as a WallPanelG2 client; ResidentTokenAsync
        /// reuses it with other credentials.
        /// </summary>
        public static Task<Token> UserTokenAsync(SiteHost site, string clientType = "WallPanelG2", string password = "nurse-pass", string user = "nurse") =>
            new WebClient(site.Hostname).AppTokensClient.GetToken(site.Hostname, user, password, "Solbakken", "1.0.0", forcedClientType: clientType);

        public static Task<Token> ResidentTokenAsync(SiteHost site) => UserTokenAsync(site, password: "ruth-pass", user: "ruth");

        /// <summary>As panel setup asks: the MAC without colons.</summary>
        public static Task<Token> PanelTokenAsync(SiteHost site, string mac = PanelMac) =>
            new WebClient(site.Hostname, new VeltelioHttpClient(false, null, null, new HttpClient(), null)).AppTokensClient
                .GetDeviceModuleToken(site.Hostname, mac.Replace(":", string.Empty), "1.0.0", "device-1", "13", "Android", "WallPanelG2", "Panel");

        /// <summary>
        /// Each call builds a new WebClient that authenticates every request with the token's id
        /// and secret.
        /// </summary>
        public static WebClient WebClientFor(Token token) =>
            new WebClient(token.Hostname, new VeltelioHttpClient(false, new TokenAuthentication(token.Id, token.Secret), null, new HttpClient(), null));

        /// <summary>The project into ProjectData.Global, through the library's own rehash.</summary>
        public static async Task<Project> LoadProjectDataAsync(Token token)
        {
            // A new SiteProjectData replaces the global instance, so handlers attached to an
            // earlier one are left behind.
            ProjectData.Global = new SiteProjectData { Token = token };
            // DateTime.MinValue is the timestamp passed to this first rehash, as
            // FailedRehashKeepsTheProjectAndStillCompletes also does.
            await ProjectData.Global.RehashAsync(new ProjectModifiedEventArgs(DateTime.MinValue));
            Assert.NotNull(ProjectData.Global.Project);
            return ProjectData.Global.Project;
        }

        /// <summary>
        /// Checks the condition before the first wait, so a condition that already holds returns at
        /// once. Otherwise it polls every 20 ms on the caller's thread and fails the test once
        /// seconds have passed.
        /// </summary>
        public static async Task Eventually(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "condition not met in " + seconds + " s");
                await Task.Delay(20);
            }
        }

        private class SiteProjectData : ProjectData
        {
            /// <summary>
            /// Single throws unless the token sees exactly one project.
            /// </summary>
            protected override Project SelectProject(List<Project> projects) => projects.Single();
        }
    }

    /// <summary>Counts what a ConnectionStateMonitor reports.</summary>
    internal class MonitorRecorder : IConnectionStateDelegate
    {
        /// <summary>
        /// Incremented by OnConnected and OnInvalidToken; the other callbacks are ignored.
        /// </summary>
        public int Connected;
        public int InvalidTokens;

        public void OnClientStateChanged() { }
        public void OnInvalidToken() => InvalidTokens++;
        public void OnConnected() => Connected++;
        public void OnAppCommands(ControllerClient.AppCommandsEventArgs e) { }
        public void OnSendlog(ControllerClient.SendlogEventArgs e) { }
        public Task OnCommandReceived(ControllerClient.CommandEventArgs e) => Task.CompletedTask;
    }
}
