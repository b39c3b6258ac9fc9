using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when its getting started panel is closed.
    /// </summary>
    public class DisposeGettingStartedPanelEvent : CompositePresentationEvent<string>
    {
    }
}
