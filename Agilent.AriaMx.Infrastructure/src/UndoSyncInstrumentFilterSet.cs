/*
 * A Prism aggregator event that passes one string payload from publisher to subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class UndoSyncInstrumentFilterSet : CompositePresentationEvent<string>
    {
    }
}
