using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event will be fired when user clicks on logout ribbon action
    /// </summary>
    public class UserLogoutEvent : CompositePresentationEvent<UserDetails>
    {
    }
}
