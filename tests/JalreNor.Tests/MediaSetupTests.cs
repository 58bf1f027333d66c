/*
 * Runs in the test process itself, not through OwnProcess. It builds a
 * MultiplexingControllerClient and drives SetupSonos and SetupHue against the site's controller
 * and web API. SonosRecorder counts the delegate callbacks so results can be checked afterwards.
 * The first test connects, discovers Hue bridges and Sonos players, binds one player to a room,
 * and plays a sound on the other. It then checks the saved media device, the store's player and
 * the bridge, and disconnects in finally. The second test only checks the web call made with a
 * token that is refused.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;
using State = Veltelio.ControllerClient.ControllerClientConnectionState;

namespace JalreNor.Tests
{
    /// <summary>Sonos and Hue setup through the Site's controller and web API.</summary>
    [Collection("Site")]
    public class MediaSetupTests
    {
        /// <summary>
        /// Each callback increments its own counter; OtherError keeps only the last exception it
        /// receives.
        /// </summary>
        private class SonosRecorder : ISonosDelegate
        {
            public int Found, NotFound, NoAccess, Saved;
            public Exception Error;

            public void DevicesFound() => Found++;
            public void DevicesNotFound() => NotFound++;
            public void NoAccessError() => NoAccess++;
            public void OtherError(Exception e) => Error = e;
            public void MediaSavedToServer() => Saved++;
        }

        [Fact]
        public async Task PlayersAndBridgesAreFoundThroughTheControllerAndAPlayerIsSavedToItsZone()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            var project = await Seed.LoadProjectDataAsync(token);
            var client = new MultiplexingControllerClient(ClientType.Veltelio, null);
            // The primary controller is set up before its connection state is polled; the test
            // sends no request until that state is Connected.
            client.InitializePrimaryController();
            var recorder = new SonosRecorder();
            var sonos = new SetupSonos(client, recorder);
            var hue = new SetupHue(client);
            try
            {
                await Seed.Eventually(() => client.PrimaryControllerClient.Value.ConnectionState == State.Connected);
                // A bridge found twice stays one bridge; the controller answers in order, so the
                // players' lines come after both.
                await hue.ShowHueModulesAsync();
                await hue.ShowHueModulesAsync();
                await sonos.StartDiscovery();
                await Seed.Eventually(() => sonos.Players.Count == 2);
                await sonos.GetProjectSetupAsync(project, token);
                var jazz = await new WebClient(site.Hostname).GetChannelsAsync("jazz");

                // Binds the first unbound player to the seeded room with the jazz channel. The
                // save is reported through MediaSavedToServer, so the test waits for Saved to
                // reach 1.
                sonos.AddDeviceToMedia(token, project, sonos.UnboundPlayers[0], project.Zones[Seed.RoomId], jazz);
                await Seed.Eventually(() => recorder.Saved == 1);
                // After the save, the setup is reloaded; the later checks expect only the second
                // player to be left in UnboundPlayers.
                await sonos.GetProjectSetupAsync(project, token);
                // Index 0 now refers to the remaining unbound player, which the store holds as
                // SonosPlayers[1].
                await sonos.PlaySoundOnUnboundSonos(0, project);

                var media = (await new WebClient(site.Hostname).GetProjectSetupAsync(token, project)).MediaDevices.Single();
                Assert.Equal((Seed.RoomId, "RINCON_000E58A00001", "Fjord Jazz"), (media.ZoneId, media.Functions.Single().Command, media.Channels.Single().Name));
                Assert.Equal("RINCON_000E58A00002", sonos.UnboundPlayers.Single().Uuid);
                // The test expects two DevicesFound callbacks, no DevicesNotFound, and no
                // OtherError.
                Assert.Equal((2, 0, null), (recorder.Found, recorder.NotFound, recorder.Error));
                var played = site.Store.Project(Seed.ProjectId).Controllers[0].SonosPlayers[1];
                await Seed.Eventually(() => played.Playing);
                Assert.Equal("//127.0.0.1/VeltelioX1/doorbell.mp3", played.Source);
                var bridge = hue.HueGateways.Single();
                Assert.Equal(("127.0.0.31", "001788FFFE000031"), (bridge.IP, bridge.Uuid));
            }
            finally
            {
                client.Disconnect();
                // Disconnect comes first; the null-conditional skips Dispose if no primary client
                // exists.
                client.PrimaryControllerClient.Value?.Dispose();
            }
        }

        [Fact]
        public async Task SetupOfAProjectOutOfReachReportsNoAccess()
        {
            await using var site = await SiteHost.StartAsync();
            var project = await Seed.LoadProjectDataAsync(await Seed.UserTokenAsync(site));
            var recorder = new SonosRecorder();
            ApiException error = null;

            // The client is never initialized here, because only the web call decides the result.
            await new SetupSonos(new MultiplexingControllerClient(ClientType.Veltelio, null), recorder)
                .GetProjectSetupAsync(project, await Seed.ResidentTokenAsync(site), e => error = e);

            // The resident's token gets 403: NoAccessError fires once, OtherError never fires, and
            // the error callback receives the ApiException.
            Assert.Equal((1, null, 403), (recorder.NoAccess, recorder.Error, error.StatusCode));
        }
    }
}
