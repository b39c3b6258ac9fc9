using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to notify the results of the MonitorRun Request event and to activate/deactivate the
    /// analysis engine for MonitorRun for a selected experiment.
    /// </summary>
    /// <status>@Reviewed</status>
    public class UpdateMonitorRunStatusEvent : CompositePresentationEvent<KeyValuePair<string, MonitorRunData>>
    {
    }
}
