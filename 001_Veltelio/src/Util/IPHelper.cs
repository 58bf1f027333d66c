/*
 * Picks the host's first IPv4 address from a DNS lookup of its own name, as a string.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Veltelio.Util
{
    internal class IpHelper
    {
        public static string GetLocalIpAddress()
        {
            try {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    // IPv6 entries are skipped; if none is IPv4 or the lookup throws, null is
                    // returned.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch (Exception) {
                return null;
            }
            return null;
        }
    }
}
