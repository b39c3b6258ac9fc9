using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when its model is reloaded.
    /// </summary>
    public class ExperimentModelReloadEvent : CompositePresentationEvent<string>
    {
    }
}
