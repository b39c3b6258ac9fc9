using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// An event used to run post run experiment, like save data to database or export excel.
    /// </summary>
    /// <status>@Reviewed</status>
    public class RunPostRunExperimentEvent : CompositePresentationEvent<string>
    {
    }
}
