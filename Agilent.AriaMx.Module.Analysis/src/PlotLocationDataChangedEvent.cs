/*
 * Prism aggregator event carrying a string key paired with a PlotWindowLocationData payload.
 */
using Agilent.AriaMx.Module.Analysis.Models;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PlotLocationDataChangedEvent : CompositePresentationEvent<KeyValuePair<string, PlotWindowLocationData>> { }
}
