/*
 * Prism aggregator event; subscribers receive a string key paired with a Plots value.
 */
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PlotActiveChanged : CompositePresentationEvent<KeyValuePair<string, Plots>> { }
}
