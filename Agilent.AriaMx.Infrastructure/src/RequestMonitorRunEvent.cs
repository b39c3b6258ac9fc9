using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to request if a MonitorRun operation can be started.
    /// </summary>
    /// <status>@Reviewed</status>
    public class RequestMonitorRunEvent : CompositePresentationEvent<MonitorRunData>
    {
    }
}
