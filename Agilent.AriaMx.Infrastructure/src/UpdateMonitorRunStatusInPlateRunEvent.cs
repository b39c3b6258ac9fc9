using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call to update MonitorRun status in plate run.
    /// </summary>
    /// <status>@Reviewed</status>
    public class UpdateMonitorRunStatusInPlateRunEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
