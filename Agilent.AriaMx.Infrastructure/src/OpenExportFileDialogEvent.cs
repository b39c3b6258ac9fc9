using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// An event fired when user request to print or export flower-plot certain
    /// </summary>
    /// <status>@Reviewed</status>
    public class OpenExportFileDialogEvent : CompositePresentationEvent<string>
    {
    }
}
