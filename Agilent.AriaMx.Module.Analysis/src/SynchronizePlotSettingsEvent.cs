using System;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with a plot type and the chart setting that the plots of that type take over.
    /// </summary>
    public class SynchronizePlotSettingsEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<Plots, ChartSetting>>>
    {
    }
}
