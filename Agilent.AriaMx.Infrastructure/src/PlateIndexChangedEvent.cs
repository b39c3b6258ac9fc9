using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call when plate index changed.
    /// </summary>
    /// <status>@Registered</status>
    public class PlateIndexChangedEvent : CompositePresentationEvent<KeyValuePair<string, int>>
    {
    }
}
