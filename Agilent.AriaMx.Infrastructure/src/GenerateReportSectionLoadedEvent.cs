using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when its report section is loaded.
    /// </summary>
    public class GenerateReportSectionLoadedEvent : CompositePresentationEvent<string>
    {
    }
}
