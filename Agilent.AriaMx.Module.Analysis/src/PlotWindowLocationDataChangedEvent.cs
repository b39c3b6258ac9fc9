/*
 * Prism aggregator event; subscribers receive a string key paired with a PlotLocationInfo.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PlotWindowLocationDataChangedEvent : CompositePresentationEvent<KeyValuePair<string, PlotLocationInfo>> { }
}
