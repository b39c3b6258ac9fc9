using System;
using System.Collections.Generic;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with a plot type and its colour-by-experiment setting.
    /// </summary>
    public class UpdateExperimentsByColorEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<Plots, MultiExperimentsTracesSetting>>>
    {
    }
}
