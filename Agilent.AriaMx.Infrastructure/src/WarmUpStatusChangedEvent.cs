using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call to that the status of warmup is changed.
    /// </summary>
    /// <status>@Reviewed</status>
    public class WarmUpStatusChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
