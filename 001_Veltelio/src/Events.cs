/*
 * Event argument types for project changes, failed rehashing and subscription expiry.
 * ProjectModifiedEventArgs passes its optional operation id to BaseEventArgs, and
 * RehashingFailedEventArgs pairs such arguments with an exception. SubscriptionExpiredEventArgs
 * does not derive from EventArgs and carries a flag and an address string.
 */
namespace Veltelio
{
    using System;

    public class ProjectModifiedEventArgs : BaseEventArgs
    {
        /// <summary>
        /// operationId is null when omitted.
        /// </summary>
        public ProjectModifiedEventArgs(DateTime previousTimestamp, string operationId = null) : base(operationId)
        {
            PreviousTimestamp = previousTimestamp;
        }

        public DateTime PreviousTimestamp { get; protected set; }
    }

    public class RehashingFailedEventArgs : EventArgs
    {
        public RehashingFailedEventArgs(ProjectModifiedEventArgs e, Exception exception)
        {
            ProjectModifiedEventArgs = e;
            Exception = exception;
        }

        public ProjectModifiedEventArgs ProjectModifiedEventArgs { get; protected set; }
        public Exception Exception { get; protected set; }
    }

    public class SubscriptionExpiredEventArgs
    {
        public SubscriptionExpiredEventArgs(bool isSubscriptionExpired, string mac)
        {
            IsSubscriptionExpired = isSubscriptionExpired;
            this.MacAddress = mac;
        }

        public bool IsSubscriptionExpired { get; protected set; }
        public string MacAddress { get; protected set; }
    }
}
