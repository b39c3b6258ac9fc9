using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the selected experiment key to close every experiment but one.
    /// </summary>
    public class CloseTillSingleExperimentEvent : CompositePresentationEvent<string>
    {
    }
}
