/*
 * Prism aggregator event; publishing it hands subscribers a string key paired with a
 * PlotArrangementMode.
 */
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PlotArrangeModeChangeEvent : CompositePresentationEvent<KeyValuePair<string, PlotArrangementMode>> { }
}
