/*
 * Computes a device id once and caches it: the physical address text of the fastest network
 * interface that is up and has a non-blank address. First throws InvalidOperationException when no
 * interface qualifies, and nothing is cached in that case, so the next read tries again.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Veltelio
{
	internal static class DeviceInfo
	{
		private static string _id;
		public static string Id => _id ?? (_id = NetworkInterface.GetAllNetworkInterfaces()
                                                                 .Where(i => i.OperationalStatus == OperationalStatus.Up)
                                                                 .OrderByDescending(i => i.Speed)
                                                                 .Select(i => i.GetPhysicalAddress()
                                                                               .ToString())
                                                                 .Where(m => !string.IsNullOrWhiteSpace(m))
                                                                 .First());
	}
}
