namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Stores the status of the Notification.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// None is 4, so default(NotificationType) is Information, not None.
        /// </summary>
        Information,
        Warning,
        Error,
        Instrument,
        None,
    }
}
