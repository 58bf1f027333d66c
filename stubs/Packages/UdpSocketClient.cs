// Stand-in for Sockets.Plugin's UdpSocketClient: sends UDP datagrams (broadcast allowed).
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Sockets.Plugin
{
    public class UdpSocketClient
    {
        private readonly UdpClient _client = new UdpClient { EnableBroadcast = true };

        /// <summary>
        /// Sends <paramref name="data"/> as one datagram to <paramref name="address"/>:<paramref name="port"/>.
        /// </summary>
        public Task SendToAsync(byte[] data, string address, int port)
        {
            return _client.SendAsync(data, data.Length, address, port);
        }
    }
}
