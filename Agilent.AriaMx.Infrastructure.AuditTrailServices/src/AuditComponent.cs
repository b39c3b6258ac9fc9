/*
 * Enumerates the sections an audit entry can belong to. Each member is tagged through
 * LocalizeDescription with the resource key of its display name, and every key matches its member
 * name except DYE's.
 */
namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// Top-level section named at the start of each audit line.
    /// </summary>
    public enum AuditComponent
    {
        /// <summary>
        /// Members take implicit values in declaration order, starting with PlateSetup at 0, so
        /// inserting a member renumbers every member after it.
        /// </summary>
        [LocalizeDescription("PlateSetup")]
        PlateSetup,

        [LocalizeDescription("Analysis")]
        Analysis,

        [LocalizeDescription("MeltCurveSettings")]
        MeltCurveSettings,

        [LocalizeDescription("UserInterface")]
        UserInterface,

        [LocalizeDescription("AnalysisSettings")]
        AnalysisSettings,

        [LocalizeDescription("WellEdit")]
        WellEdit,

        [LocalizeDescription("SettingsModel")]
        SettingsModel,

        [LocalizeDescription("ModifyData")]
        ModifyData,

        [LocalizeDescription("ReplicateSetWells")]
        ReplicateSetWells,

        [LocalizeDescription("DifferenceCurvePlot")]
        DifferenceCurvePlot,

        [LocalizeDescription("Undo")]
        Undo,

        [LocalizeDescription("SoftwareMethodSampleDetails")]
        SoftwareMethodSampleDetails,

        /// <summary>
        /// The member is spelled DYE but its key is Dye, so the key cannot be built from this
        /// member's name.
        /// </summary>
        [LocalizeDescription("Dye")]
        DYE,

        [LocalizeDescription("PlateSetupWellSetting")]
        PlateSetupWellSetting,
    }
}
