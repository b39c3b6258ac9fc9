/*
 * Prism aggregator event whose payload is a string key and a double.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PlotsViewMaxWidthChangedEvent : CompositePresentationEvent<KeyValuePair<string, double>> { }
}
