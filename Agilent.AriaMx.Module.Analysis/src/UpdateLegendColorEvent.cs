using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the chart whose legend colours changed.
    /// </summary>
    public class UpdateLegendColorEvent : CompositePresentationEvent<KeyValuePair<string, ChartSettingKey>>
    {
    }
}
