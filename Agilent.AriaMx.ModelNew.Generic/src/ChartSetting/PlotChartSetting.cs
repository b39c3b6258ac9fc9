/*
 * Defines the enums that chart settings use to pick a grid line style, a chart setting key, a plot
 * arrangement, a coloring mode, a plot kind and grid line visibility. Only enum declarations
 * appear here. Every member has an explicit integer value, so casts between ints and these enums
 * keep their meaning even if members are reordered.
 */
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    public enum GridLineType
    {
        Dashed = 0,
        Solid = 1
    }

    /// <summary>
    /// None is 0, so a default-initialized ChartSettingKey field reads as None.
    /// </summary>
    public enum ChartSettingKey
    {
        None = 0,
        AmplificationPlot = 1,
        StandardCurve = 2,
        MeltCurve = 3,
        ZygosityChart = 4,
        RelativeChart = 5,
        DualScatterPlot = 6,
        PopulationDitributionChart = 7,
        TextReport = 8,
        DifferencePlot = 9,
        RawDataPlot = 10,
        Amplification_Baseline_Corrected = 11,
        Setting602 = 12,
        Setting90 = 13
    }

    /// <summary>
    /// The two manual arrangement values come after all the numbered modes, at 17 and 18, so the
    /// numbered modes stay in the contiguous range 0 to 16.
    /// </summary>
    public enum PlotArrangementMode
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2_1 = 2,
        Mode2_2 = 3,
        Mode3_1 = 4,
        Mode3_2 = 5,
        Mode3_3 = 6,
        Mode3_4 = 7,
        Mode4_1 = 8,
        Mode4_2 = 9,
        Mode4_3 = 10,
        Mode4_4 = 11,
        Mode4_5 = 12,
        Mode5_1 = 13,
        Mode5_2 = 14,
        Mode5_3 = 15,
        Mode5_4 = 16,
        Mode_Manual_Default = 17,//a mode value for manual arrangement
        Mode_Manual_Cascade = 18  //a mode value for manual arrangement
    }

    /// <summary>
    /// All is 0, so a default-initialized PlotColorsBy is All rather than Dye.
    /// </summary>
    public enum PlotColorsBy
    {
        All = 0,
        Dye = 1
    }

    /// <summary>
    /// None is 6, not 0, so a default-initialized Plots value is AmpPlots. Code that tests for no
    /// plot must compare against None explicitly.
    /// </summary>
    public enum Plots
    {
        AmpPlots = 0,
        StandardCurve = 1,
        Melt_DerivativeCurve = 2,
        Melt_DifferencePlots = 3,
        RelativeQuantity = 4,
        AlleleDetermination = 5,
        None = 6,
        RDP = 7,
        PopulationDistribution = 8,
        Amplification_Baseline_Corrected = 9,
        Endpoint = 10,
        DeltaRnVsPosition = 11,
        FCPropagation = 12,
        HRM = 13,
        HRMMaxStackSingleWell = 14,
        Cycle = 15,
        AmplificationPlot = 16,
        SampleRawData = 17,
        Well = 18,
        WellAnalysis = 19,
        AnalyteResutls = 20,
        Curve = 21,
        CycleThreshold = 22,
        GenotypeDiscrimination = 23,
        DecisionSummary = 24,
        TabularResult = 25,
        ThermalProfilePlot = 26
    }

    /// <summary>
    /// ShowBothAxis is 0, so a default-initialized value shows grid lines on both axes. Hide is the
    /// last member, at 3.
    /// </summary>
    public enum ShowGridLines
    {
        ShowBothAxis = 0,
        ShowXAxis = 1,
        ShowYAxis = 2,
        Hide = 3
    }
}
