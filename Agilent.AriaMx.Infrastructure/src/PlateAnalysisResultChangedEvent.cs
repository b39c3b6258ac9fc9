using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call to update qPCR analysis setting changes.
    /// Need to update the ui and analysis calculator result for plate setup.
    /// </summary>
    /// <status>@Reviewed</status>
    public class PlateAnalysisResultChangedEvent : CompositePresentationEvent<string>
    {
    }
}
