// Stand-in for the controllers' UDP discovery reply: on 127.0.0.1 (port 9778 by default, since the
// client itself binds 9777) it answers "query_ctrl" to the sender with
// "1 io123 master <mac> <firmware> a@<serial>@b" for each controller of the seed.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JalreNor.Site
{
    public class Discovery
    {
        private readonly SiteStore _store;
        private readonly UdpClient _udp;

        public Discovery(SiteStore store, SiteSettings settings)
        {
            _store = store;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, settings.DiscoveryPort));
        }

        public void Start()
        {
            _ = ReceiveLoopAsync();
        }

        public void Stop()
        {
            _udp.Dispose();
        }

        private async Task ReceiveLoopAsync()
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await _udp.ReceiveAsync();
                }
                catch (Exception)
                {
                    return;
                }
                if (Encoding.ASCII.GetString(received.Buffer).Trim() != "query_ctrl")
                {
                    continue;
                }
                foreach (var controller in _store.Data.Projects.SelectMany(p => p.Controllers))
                {
                    var reply = Encoding.ASCII.GetBytes($"1 io123 master {controller.MacAddress} {controller.Firmware} a@{controller.SerialNumber}@b");
                    await _udp.SendAsync(reply, reply.Length, received.RemoteEndPoint);
                }
            }
        }
    }
}
