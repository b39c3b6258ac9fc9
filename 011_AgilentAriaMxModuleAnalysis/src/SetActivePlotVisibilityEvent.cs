using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the plot type made active.
    /// </summary>
    public class SetActivePlotVisibilityEvent : CompositePresentationEvent<KeyValuePair<string, Plots>>
    {
    }
}
