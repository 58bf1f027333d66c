/*
 * Returns the first IPv4 address that DNS lists for this machine's host name, or null when none is
 * listed or the lookup throws.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Veltelio.Util
{
    class IpHelper
    {
        public static string GetLocalIpAddress()
        {
            try
            {
                foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
    }
}
