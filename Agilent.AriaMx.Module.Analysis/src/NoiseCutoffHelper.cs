/*
 * Static helpers that decide whether a log-scale noise cutoff applies to a plot's y axis and where
 * its lower margin sits. The margin comes from the smallest selected threshold for the active
 * fluorescence term, lowered in log10 space. Visibility needs amplification plots, a dR or dRn
 * term, Experiment mode and a nonzero smallest selected threshold. Enablement needs
 * AxisSettings[1] to be logarithmic and auto-limited. CheckLogNoiseCutoffOn combines both checks
 * with that entry's IsYAxisNoiseCutoff flag.
 */
using System.Linq;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    public static class NoiseCutoffHelper
    {
        /// <summary>
        /// The query assumes at least one selected threshold for the term, which
        /// CheckIsYAxisNoiseCutoffVisible checks. For example, if the margin were 0.5, a smallest
        /// threshold of 1000 gives log 3, then 2.5, and the result is 10^2.5, about 316.
        /// </summary>
        public static double GetMinThresLowerMargin(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, ThresholdControlSettings thresholdSettings)
        {
            var selectedFluorescenceTerm = multiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm;
            var minThreshold = thresholdSettings.ThresholdFluorescenceData.Where(n => n.RType == selectedFluorescenceTerm && n.IsSelected).Select(n => n.ThresholdValue).Min();
            var logMinThreshold = System.Math.Log10(minThreshold);
            var logVal = logMinThreshold - ApplicationConfigurations.NoiseCutoffMarginPercent;
            return System.Math.Pow(10, logVal);
        }



        public static bool CheckLogNoiseCutoffOn(ChartSetting currentChartSetting,
            MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, ThresholdControlSettings thresholdSettings, AnalysisMode analysisMode, Plots plotType)
        {
            return CheckIsYAxisNoiseCutoffVisible(multiPlateRunScreenSetModel, plotType, 
                                                    thresholdSettings, analysisMode)
                                                    && CheckIsYAxisNoiseCutoffEnabled(currentChartSetting)
                                                    && currentChartSetting.AxisSettings[1].IsYAxisNoiseCutoff;
        }

        public static bool CheckIsYAxisNoiseCutoffEnabled(ChartSetting currentChartSetting)
        {
            // Both flags must hold, so a linear or manually limited axis disables the cutoff.
            return currentChartSetting.AxisSettings[1].IsLogarithmic &&
                   currentChartSetting.AxisSettings[1].IsAutoLimit;
        }

        public static bool CheckIsYAxisNoiseCutoffVisible(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
            Plots plotType, ThresholdControlSettings thresholdControlSettings, AnalysisMode analysisMode)
        {
            var selectedFluorescenceTerm = multiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm;

            // The term is read before this check, so the screen set model must be non-null even
            // when the settings are null.
            if (thresholdControlSettings == null)
                return false;

            if (plotType == Plots.AmpPlots)
            {
                if (selectedFluorescenceTerm == AnalysisTerm.dR ||
                    selectedFluorescenceTerm == AnalysisTerm.dRn)
                {
                    if (analysisMode == AnalysisMode.Experiment)
                    {
                        if (thresholdControlSettings.ThresholdFluorescenceData.Where(n => n.RType == selectedFluorescenceTerm && n.IsSelected).Any())
                        {
                            var minThreshold = thresholdControlSettings.ThresholdFluorescenceData.Where(n => n.RType == selectedFluorescenceTerm && n.IsSelected).Select(n => n.ThresholdValue).Min();
                            // A zero minimum is rejected because Math.Log10(0) is negative
                            // infinity in GetMinThresLowerMargin.
                            return minThreshold != 0;
                        }
                    }
                }
            }

            return false;
        }
    }
}
