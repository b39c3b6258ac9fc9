/*
 * Prism event type carrying a single string payload to subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class GetCurrentActivePlotEvent: CompositePresentationEvent<string>
    {
    }
}
