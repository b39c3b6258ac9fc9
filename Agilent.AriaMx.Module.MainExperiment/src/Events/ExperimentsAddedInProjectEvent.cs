using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.MainExperiment.Events
{
    /// <summary>
    ///  Event published when experiments are added to a project
    /// </summary>
    public class ExperimentsAddedInProjectEvent : CompositePresentationEvent<string>
    { }
}
