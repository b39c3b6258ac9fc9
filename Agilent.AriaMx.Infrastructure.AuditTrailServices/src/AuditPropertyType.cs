/*
 * Enumerates the properties an audit entry can report as changed, each tagged with the resource
 * key of its display text. Some keys repeat the member name, some add an Audit prefix and some use
 * different wording, so the key must be read from the attribute and not built from the name.
 * Members take implicit values in declaration order.
 */
namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    /// <summary>
    /// Names the setting that changed; this is the second field of most entries.
    /// </summary>
    public enum AuditPropertyType
    {
        /// <summary>
        /// The key adds the Audit prefix, so the bare member name is not a resource key here.
        /// </summary>
        [LocalizeDescription("AuditExperimentNote")]
        ExperimentNote,

        [LocalizeDescription("ReferenceDye")]
        ReferenceDye,

        [LocalizeDescription("WellType")]
        WellType,

        /// <summary>
        /// Shares the "WellName" resource key with AuditProperty.WellName, so both render as
        /// identical text.
        /// </summary>
        [LocalizeDescription("WellName")]
        WellName,

        [LocalizeDescription("TargetName")]
        TargetName,

        /// <summary>
        /// SampleName maps to AuditSampleName, while TargetName just above it uses its bare name.
        /// </summary>
        [LocalizeDescription("AuditSampleName")]
        SampleName,

        [LocalizeDescription("AuditAssignReplicate")]
        AssignReplicate,

        [LocalizeDescription("AuditWellPerReplicateSet")]
        WellPerReplicateSet,

        [LocalizeDescription("AuditAddDye")]
        AddDye,

        /// <summary>
        /// AlleleA, AlleleB and Hetero name the allele settings themselves. The RenameAlleleA,
        /// RenameAlleleB and RenameHetero members further down have separate Audit keys for
        /// renaming them.
        /// </summary>
        [LocalizeDescription("AlleleA")]
        AlleleA,

        [LocalizeDescription("AlleleB")]
        AlleleB,

        /// <summary>
        /// Same key as AuditProperty.Hetero, so the two enums render this entry identically.
        /// </summary>
        [LocalizeDescription("Hetero")]
        Hetero,

        /// <summary>
        /// The resource keys spell "Standar"; renaming them requires matching resource entries, or
        /// the raw key is shown instead.
        /// </summary>
        [LocalizeDescription("AuditStandarQuantitiesTarget")]
        StdQUantitiesTarget,

        [LocalizeDescription("AuditStandarQuantitiesAmount")]
        StdQUantitiesAmount,

        [LocalizeDescription("AuditStandarQuantitiesFactors")]
        StdQUantitiesFactors,

        [LocalizeDescription("AuditStandarQuantitiesUnits")]
        StdQUantitiesUnits,

        [LocalizeDescription("FluorescenceTerm")]
        FluorescenceTerm,

        [LocalizeDescription("GraphType")]
        GraphType,

        /// <summary>
        /// The threshold and cycle members use Audit-prefixed keys, while SigmaMultiplier below
        /// uses its bare name.
        /// </summary>
        [LocalizeDescription("AuditThresholdFluorescence")]
        ThresholdFluorescence,

        [LocalizeDescription("AuditBackgroundBasedThresholdStartCycle")]
        BackgroundBasedThresholdStartCycle,

        [LocalizeDescription("AuditBackgroundBasedThresholdEndCycle")]
        BackgroundBasedThresholdEndCycle,

        [LocalizeDescription("SigmaMultiplier")]
        SigmaMultiplier,

        [LocalizeDescription("GenotypeCalls")]
        GenotypeCalls,

        /// <summary>
        /// The key keeps the member's lower-case c: AuditLastcycle.
        /// </summary>
        [LocalizeDescription("AuditLastcycle")]
        Lastcycle,

        [LocalizeDescription("AuditRenameAlleleA")]
        RenameAlleleA,

        [LocalizeDescription("AuditRenameAlleleB")]
        RenameAlleleB,

        [LocalizeDescription("AuditRenameHetero")]
        RenameHetero,

        [LocalizeDescription("Points")]
        Points,

        /// <summary>
        /// None of the three Controltarget members has a key that matches its name. They map to
        /// AuditTargetWellType, AuditTargetWellId and AuditControlTarget.
        /// </summary>
        [LocalizeDescription("AuditTargetWellType")]
        ControltargetWellType,

        [LocalizeDescription("AuditTargetWellId")]
        ControltargetWellId,

        [LocalizeDescription("AuditControlTarget")]
        Controltarget,

        /// <summary>
        /// Target uses the bare key Target, distinct from both TargetName and Controltarget's
        /// AuditControlTarget.
        /// </summary>
        [LocalizeDescription("Target")]
        Target,

        [LocalizeDescription("AuditTemperatureRangeLower")]
        TemperatureRangeLower,

        [LocalizeDescription("AuditTemperatureRangeUpper")]
        TemperatureRangeUpper,

        [LocalizeDescription("AuditProductMeltingTemperatureMaxNumber")]
        ProductMeltingTemperatureMaxNumber,

        /// <summary>
        /// MinPeakHeight uses its bare name, unlike the temperature members before it, which carry
        /// the Audit prefix.
        /// </summary>
        [LocalizeDescription("MinPeakHeight")]
        MinPeakHeight,

        [LocalizeDescription("AuditRQMode")]
        RQMode,

        [LocalizeDescription("AuditConfidenceLevel")]
        ConfidenceLevel,

        [LocalizeDescription("AuditCrosstalkCorrection")]
        CrosstalkCorrection,

        [LocalizeDescription("ThresholdLock")]
        ThresholdLock,

        /// <summary>
        /// This is the last member and has no trailing comma, so adding a member after it means
        /// adding a comma on this line.
        /// </summary>
        [LocalizeDescription("YAxisScale")]
        YAxisScale
    }
}
