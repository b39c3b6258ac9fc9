using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is be used to publish data required to export TP setup to excel,pdf,xml
    /// </summary>
    /// <status>@Registered</status>
    public class ThermalProfleDataAvailableEvent : CompositePresentationEvent<KeyValuePair<string, ThermalProfileExportData>>
    {
    }
}
