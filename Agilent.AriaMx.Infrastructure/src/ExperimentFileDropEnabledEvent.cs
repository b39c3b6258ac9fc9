using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published to allow or refuse experiment files dropped on the main window.
    /// </summary>
    public class ExperimentFileDropEnabledEvent : CompositePresentationEvent<bool>
    {
    }
}
