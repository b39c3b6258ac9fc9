using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event will be fired when the user account info is modified in the Settings Dialog
    /// </summary>
    public class UserChangedEvent : CompositePresentationEvent<UserDetails>
    {
    }
}
