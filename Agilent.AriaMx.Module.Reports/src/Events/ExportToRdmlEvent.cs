using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    /// <summary>
    /// Event to trigger export to RDML from the Export Ribbon
    /// </summary>
    public class ExportToRdmlEvent : CompositePresentationEvent<string>
    {
    }
}
