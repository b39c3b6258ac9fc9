using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// An event used to publish a change in user prefernces has been made.
    /// </summary>
    public class UpdateUserPreferenceChangedEvent : CompositePresentationEvent<string>
    {
    }
}
