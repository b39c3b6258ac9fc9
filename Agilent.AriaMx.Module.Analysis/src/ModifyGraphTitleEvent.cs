/*
 * Defines a Prism event for changing a view title. Subscribers receive a string key paired with
 * the plate index, selected plot and new title.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Modify data modifying the view title.
    /// </summary>
    public struct ModifyTitleData
    {
        public int PlateIndex { get; set; }
        public Plots SelectedPlot { get; set; }
        public string Title { get; set; }
    }

    public class ModifyGraphTitleEvent : CompositePresentationEvent<KeyValuePair<string, ModifyTitleData>>
    {
    }
}
