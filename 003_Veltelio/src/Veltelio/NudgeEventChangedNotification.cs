/*
 * Data holder with message, sound and notification id strings, plus an open dictionary of extra
 * properties keyed by name.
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
