using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Configuration;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Plot error message data.
    /// </summary>
    public class PlotsErrorMessageData
    {
        /// <summary>
        /// Plate index, analysis mode, target and plot type together name the one plot this error
        /// state belongs to.
        /// </summary>
        public int PlateIndex { get; set; }
        public AnalysisMode AnalysisMode { get; set; }
        public string TargetName { get; set; }
        public Plots PlotType { get; set; }
        /// <summary>
        /// HasError is kept apart from the message, so clearing an error is sent as HasError false.
        /// </summary>
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Event use to update plot error message when there is error calculating data.
    /// </summary>
    public class PlotErrorMessageDataChangedEvent : CompositePresentationEvent<KeyValuePair<string, PlotsErrorMessageData>>
    {
    }

}
