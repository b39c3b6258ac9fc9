using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when its export data section is loaded.
    /// </summary>
    public class ExportDataSectionLoadedEvent : CompositePresentationEvent<string>
    {
    }
}
