/*
 * Plain data holder for a notification's message, sound, identifier and extra named properties.
 */
using System.Collections.Generic;

namespace Veltelio
{
	public class NudgeEventChangedNotification
	{
		public string Message { get; set; }
		public string Sound { get; set; }
		public string NotificationId { get; set; }

		public Dictionary<string, object> Properties { get; set; }
	}
}
