/*
 * Prism event type carrying a single string payload to its subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AddStandardCurveConfidenceIntervalsEvent : CompositePresentationEvent<string>
    {
    }
}
