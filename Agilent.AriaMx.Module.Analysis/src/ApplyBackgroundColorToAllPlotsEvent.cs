/*
 * Prism event carrying a pair of strings through the event aggregator.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class ApplyBackgroundColorToAllPlotsEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
