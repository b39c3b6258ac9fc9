using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.Events
{
    /// <summary>
    /// Event that indicates that an RDML section has changed
    /// </summary>
    public class RdmlSectionSelectionChangedEvent : CompositePresentationEvent<KeyValuePair<string, RdmlItemChangeInformation>>
    {
    }
}
