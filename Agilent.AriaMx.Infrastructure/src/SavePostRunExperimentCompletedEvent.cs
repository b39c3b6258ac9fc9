/*
 * A Prism aggregator event that passes a single string payload to its subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class SavePostRunExperimentCompletedEvent : CompositePresentationEvent<string>
    {
    }
}
