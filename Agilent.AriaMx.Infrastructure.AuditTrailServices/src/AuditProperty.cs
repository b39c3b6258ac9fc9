/*
 * Lists the settings and values that audit entries name, each paired with the text shown for it.
 * GetDescription reads that text from the member's attribute, and AuditTrailStringBuilder puts it
 * into entries. A member marked LocalizeDescription carries a lookup key, and the translated text
 * replaces the key when the lookup finds one. A member marked plain Description carries fixed text
 * that reads the same in every language.
 */
using System.ComponentModel;

namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// No member has an explicit number, so each is numbered by its position from zero, and
    /// inserting a member shifts the number of every member after it.
    /// </summary>
    public enum AuditProperty
    {
        [LocalizeDescription("WellName")]
        WellName,

        /// <summary>
        /// The key need not match the member name: ReplicateSymbol is looked up as
        /// AuditReplicateSymbol, so renaming the member leaves its text alone, while editing the
        /// key changes it.
        /// </summary>
        [LocalizeDescription("AuditReplicateSymbol")]
        ReplicateSymbol,

        [LocalizeDescription("AuditReplicate")]
        Replicates,

        [LocalizeDescription("DirectionOfAssignment")]
        DirectionOfAssignment,

        [LocalizeDescription("AuditSmoothingOperation")]
        SmoothingOperation,

        [LocalizeDescription("AuditSavitzkyGolayOperation")]
        SavitzkyGolayOperation,

        [LocalizeDescription("AuditMinPeakHeightOperation")]
        MinPeakHeightOperation,

        [LocalizeDescription("Normalization")]
        Normalization,

        [LocalizeDescription("DisplayBy")]
        DisplayBy,

        [LocalizeDescription("AuditErrorbar")]
        ErrorBar,

        [LocalizeDescription("ChartType")]
        ChartType,

        [LocalizeDescription("Linear")]
        Linear,

        [LocalizeDescription("Log")]
        Log,

        [LocalizeDescription("AuditApplyStdCurveEfficienciesToCQResults")]
        ApplyStdCurveEfficienciesToCQResults,

        [LocalizeDescription("AuditShowConfidenceInterval")]
        ShowConfidenceInterval,

        /// <summary>
        /// From here to MinusRn the text is fixed, not translated, and includes characters outside
        /// ASCII such as Δ and ’.
        /// </summary>
        [Description("R")]
        R,

        [Description("Rn")]
        Rn,

        [Description("ΔR")]
        dR,

        [Description("ΔRn")]
        dRn,

        [Description("R last")]
        RLastFluoroscence,

        [Description("ΔR last")]
        dRLastFluoroscence,

        [Description("Rn last")]
        RnLastFluoroscence,

        [Description("ΔRn last")]
        dRnLastFluoroscence,

        [Description("R last/R first")]
        RLastByRFirstFluoroscence,

        [Description("-R’(T)")]
        MinusR,

        [Description("-Rn’(T)")]
        MinusRn,

        /// <summary>
        /// Text is localized again from here, and when a lookup returns empty the key itself, such
        /// as NTC, is shown.
        /// </summary>
        [LocalizeDescription("Unknown")]
        Unknown,

        [LocalizeDescription("Buffer")]
        Buffer,

        [LocalizeDescription("NAC")]
        NAC,

        [LocalizeDescription("NTC")]
        NTC,

        [LocalizeDescription("Standard")]
        Standard,

        [LocalizeDescription("AuditNoRT")]
        NoRT,

        [LocalizeDescription("Calibrator")]
        Calibrator,

        [LocalizeDescription("AuditHomoAlleleA")]
        HomoAlleleA,

        [LocalizeDescription("AuditHomoAlleleB")]
        HomoAlleleB,

        [LocalizeDescription("Hetero")]
        Hetero,

        /// <summary>
        /// From here on the members are settings written with a two-state word.
        /// </summary>
        [LocalizeDescription("TreatAllReplicatesAsOneTarget")]
        TreatAllReplicatesAsOneTarget,

        [LocalizeDescription("ApplyFoldChange")]
        ApplyFoldChange,

        [LocalizeDescription("UseCt")]
        UseCt,

        [LocalizeDescription("IsManualAssignSelected")]
        IsManualAssignSelected,
    }
}
