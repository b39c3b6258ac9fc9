using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Event to open manual call dialog window.
    /// </summary>
    public class OpenEditManualCallDialogEvent : CompositePresentationEvent<string>
    { }
}
