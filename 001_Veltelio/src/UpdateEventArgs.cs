namespace Veltelio
{
    /// <summary>
    /// Standard event signature pairing the sender with its argument type.
    /// </summary>
    public delegate void UpdateEventHandler(object sender, UpdateEventArgs e);

    public delegate void RehashingFailedEventHandler(object sender, RehashingFailedEventArgs e);


    public delegate void ProjectModifiedEventHandler(object sender, ProjectModifiedEventArgs e);

    public delegate void SubscriptionExpiredEventHandler(object sender, SubscriptionExpiredEventArgs e);
}
