/*
 * String constants for report element names. Because they are const, their values are compiled
 * into every assembly that uses them, so changing one means rebuilding those assemblies.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class ReportElementName
    {
        public const string PLOT_IMAGE = "PlotImage";
        public const string LEGEND_IMAGE = "LegendImage";
        public const string TABULAR_RESULT_TABLE = "TabularResultTable";
        public const string TARGET_INFORMATION_TABLE = "ShowTargetInformationTable";
        public const string COVER_PAGE_BACKGROUND_IMAGE = "CoverPageBackgroundImage";
        public const string COVER_PAGE_EXPERIMENT_NAME = "CoverExperimentName";
        public const string COVER_PAGE_DESCRIPTION = "CoverPageDescription";
        public const string THERMAL_PROFILE_NOTES = "ThermalProfileNotes";
        public const string EXPERIMENT_NOTES = "ExperimentNotes";
        public const string INSTRUMENT_ERRORS = "InstrumentErrors";
        /// <summary>
        /// Unlike the other values, this one is lower-case and contains a space, so any comparison
        /// against it must use exactly this text.
        /// </summary>
        public const string ANALYSIS_SETTINGS = "analysis settings";
    }
}
