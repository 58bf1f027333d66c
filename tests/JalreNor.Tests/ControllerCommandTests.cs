/*
 * Opens a room panel's lock page, then connects a TCP client to the site's controller port and
 * sends four commands in turn. After each command it waits for the app to act: a toast is shown, a
 * log file is stored, the client is rebuilt, or debug logging is turned off.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using JalreNor.Site;
using Veltelio;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>Commands a controller relays to the running panel, sent through the Site's controller.</summary>
    [Collection("Site")]
    public class ControllerCommandTests
    {
        [Fact]
        public Task CommandsFromTheControllerReachTheApp() => OwnProcess.RunAsync(Commands);

        private static async Task Commands()
        {
            await using var site = await SiteHost.StartAsync();
            await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);
            var first = App.Client;
            using var controller = new TcpClient();
            await controller.ConnectAsync(IPAddress.Loopback, site.Settings.ControllerPort);
            Task Send(string command) => controller.GetStream().WriteAsync(Encoding.ASCII.GetBytes("\u0001echoall \"" + command + "\"\u0002")).AsTask();

            await Send("ShowMessage 1 Dinner at five");
            await Seed.Eventually(() => ((ToastRecorder)UserDialogs.Instance).LastToast?.Message == "Dinner at five");

            await Send("SendFatalLog 02:00:00:00:00:01 Panel stopped");
            await Seed.Eventually(() => site.Store.ControllerFiles.Count == 1);
            var file = site.Store.ControllerFiles.Single();
            // The key holds the MAC from the command with its colons removed: 02:00:00:00:00:01
            // becomes 020000000001.
            Assert.StartsWith("/tmp/touch_020000000001_", file.Key);
            Assert.Contains(" INFO: Connecting zone ", Encoding.ASCII.GetString(file.Value));

            await Send("UpdateProject 1");
            // UpdateProject is expected to replace App.Client, so the check compares it with the
            // client captured before and also waits for the new one to reach ConnectedBoth.
            await Seed.Eventually(() => App.Client != first && App.Client?.ControllerClientManager?.Client.ConnectionLastState == MultiplexingClientConnectionState.ConnectedBoth);
            await Panel.WaitForPageAsync<RoomPanelLockPage>();
            await Send("DebugLog 1 0");
            await Seed.Eventually(() => !BackLog.GetDebugLogEnabled());
        }
    }
}
