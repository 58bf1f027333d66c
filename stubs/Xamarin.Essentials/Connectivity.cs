// Stand-in for Xamarin.Essentials Connectivity and NetworkAccess: the machine's network state,
// read from its network interfaces (no traffic is sent).
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet when an interface other than loopback is up and has a gateway; Local when one is
        /// up with an address but no gateway; None otherwise.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var access = NetworkAccess.None;
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up
                        || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }

                    var properties = networkInterface.GetIPProperties();
                    if (properties.GatewayAddresses.Any())
                    {
                        return NetworkAccess.Internet;
                    }

                    if (properties.UnicastAddresses.Any())
                    {
                        access = NetworkAccess.Local;
                    }
                }

                return access;
            }
        }
    }
}
