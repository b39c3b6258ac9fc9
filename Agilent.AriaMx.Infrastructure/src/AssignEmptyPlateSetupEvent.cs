using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when its empty plate setup is to be assigned.
    /// </summary>
    public class AssignEmptyPlateSetupEvent : CompositePresentationEvent<string>
    {
    }
}
