using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event will be fired when user logged into the system
    /// </summary>
    public class UserLoginEvent : CompositePresentationEvent<UserDetails>
    {
    }
}
