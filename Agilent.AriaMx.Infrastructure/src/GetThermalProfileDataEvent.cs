using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Occurs when Export/Prinit is requested.
    /// </summary>
    /// <status>@Registered</status>
    public class GetThermalProfileDataEvent : CompositePresentationEvent<KeyValuePair<string, ThermalProfileExportData>>
    {
    }
}
