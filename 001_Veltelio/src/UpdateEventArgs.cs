/*
 * Declares event delegate types: eight take an object sender plus their own argument class and
 * return nothing, while the trust-failure callback takes a host name and certificate and returns a
 * bool.
 */
namespace Veltelio
{
    public delegate void UpdateEventHandler(object sender, UpdateEventArgs e);

    public delegate void RehashingFailedEventHandler(object sender, RehashingFailedEventArgs e);


    public delegate void ProjectModifiedEventHandler(object sender, ProjectModifiedEventArgs e);

    public delegate void SubscriptionExpiredEventHandler(object sender, SubscriptionExpiredEventArgs e);

    public delegate void AlarmEventHandler(object sender, AlarmEventArgs e);

    public delegate void EventReceivedEventHandler(object sender, EventReceivedEventArgs e);

    /// <summary>
    /// AlarmEventHandler and AlarmReceivedEventHandler are distinct delegate types with different
    /// argument classes, so a handler written for one does not fit the other.
    /// </summary>
    public delegate void AlarmReceivedEventHandler(object sender, AlarmReceivedEventArgs e);

    public delegate void ZoneModifiedEventHandler(object sender, ZoneModifiedEventArgs e);

    /// <summary>
    /// Called when the server's certificate is not trusted; true accepts it anyway.
    /// </summary>
    public delegate bool TrustFailureCallbackDelegate(string hostname, System.Security.Cryptography.X509Certificates.X509Certificate certificate);
}
