/*
 * Declares a Prism event whose payload pairs a string key with an int, a Plots value and an
 * AnalysisMode.
 */
using System;
using System.Collections.Generic;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class ActivePlotsChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<int, Plots, AnalysisMode>>>
    {
    }
}
