using System;
using System.Collections.Generic;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis.Events
{
    /// <summary>
    /// Publish event when mode is changed.
    /// </summary>
    public class AnalysisModeChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<Plots,AnalysisMode>>>
    {
    }
}
