/*
 * Event data with a subscription-expired flag and a MAC address, set in the constructor and
 * read-only outside subclasses.
 */
namespace Veltelio
{
	public class SubscriptionExpiredEventArgs
	{
		public SubscriptionExpiredEventArgs(bool isSubscriptionExpired,string mac)
		{
			IsSubscriptionExpired = isSubscriptionExpired;
			MacAddress = mac;
		}

		public bool IsSubscriptionExpired { get; protected set; }

		public string MacAddress { get; protected set; }
	}
}
