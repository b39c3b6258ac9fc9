using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is to be used to publish indeterministic progress bar msg
    /// </summary>
    /// <status>@Reviewed</status>
    public class IndeterministicProgressBarEvent : CompositePresentationEvent<bool>
    {
    }
}
