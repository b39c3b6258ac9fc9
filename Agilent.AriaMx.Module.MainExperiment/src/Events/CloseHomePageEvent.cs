using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.MainExperiment.Events
{
    /// <summary>
    ///  Event published to close the home page
    /// </summary>
    public class CloseHomePageEvent : CompositePresentationEvent<string>
    { }
}
