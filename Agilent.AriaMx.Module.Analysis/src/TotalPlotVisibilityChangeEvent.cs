using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the arrange mode after the number of visible plots changed.
    /// </summary>
    public class TotalPlotVisibilityChangeEvent : CompositePresentationEvent<KeyValuePair<string, PlotArrangementMode>>
    {
    }
}
