/*
 * Names the melt curve settings that can be identified one by one, among them smoothing, peak
 * count and peak height limits, normalization, the temperature range bounds, melting temperature
 * controls and targets.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum MeltCurveSettingsProperty
    {
        IsMoreSettingDiff,
        IsMoreSetting,
        FluorescenceTerm,
        SmoothingPoints,
        ApplySmoothing,
        MaxNumberOfTmProducts,
        ResetMinPeak,
        MinPeakHeight,
        MinPeakHeightMinusRn,
        Normalization,
        TemperatureRangeUpper,
        TemperatureRangeLower,
        EnableProductMeltingTemperatureControl,
        MeltingTemperatureControlsVisibility,
        EnableMinPeakHeight,
        Targets
    }
}
