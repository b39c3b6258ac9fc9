using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the list of visible plot types.
    /// </summary>
    public class TotalNumberOfPlot : CompositePresentationEvent<KeyValuePair<string, List<Plots>>>
    {
    }
}
