using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the main window is deactivated.
    /// </summary>
    public class AppWindowDeactivateEvent : CompositePresentationEvent<bool>
    {
    }
}
