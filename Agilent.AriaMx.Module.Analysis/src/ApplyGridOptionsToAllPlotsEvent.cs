/*
 * Prism event, visible only inside this assembly, whose payload pairs a string key with a
 * ChartSetting.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    internal class ApplyGridOptionsToAllPlotsEvent : CompositePresentationEvent<KeyValuePair<string, ChartSetting>>        
    {
    }
}
