using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is to be used to send Notifications to inform status updates
    /// </summary>
    public class NotificationEvent : CompositePresentationEvent<Notification>
    {
    }
}
