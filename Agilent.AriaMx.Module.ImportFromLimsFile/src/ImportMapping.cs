/*
 * Defines three enums for the LIMS file import: supported experiment types, mapping areas, and the
 * fields an imported column can be mapped to. Each enum uses EnumToDescriptionConverter as its
 * type converter and gives its members LocalizeDescription keys. Members marked Browsable(false)
 * are hidden from consumers that honor that attribute. In the field enum, paired ...FieldsStart
 * and ...FieldsEnd members bracket each group, so declaration order carries meaning.
 */
using System.ComponentModel;
using Agilent.AriaMx.Infrastructure;
namespace Agilent.AriaMx.Module.ImportFromLimsFile
{
    [TypeConverter(typeof(EnumToDescriptionConverter))]
    public enum ImportSupportedExperimentType
    {
        /// <summary>
        /// Undefined is declared first, so it has value 0, the enum's default; it has an empty
        /// description key and is not browsable.
        /// </summary>
        [LocalizeDescription("")]
        [Browsable(false)]
        Undefined,

        [LocalizeDescription("AlleleDiscriminationRealTimeExperimentType")]
        AlleleDiscriminationRealTime,

        [LocalizeDescription("AlleleDiscriminationFluorescenceProbeExperimentType")]
        AlleleDiscriminationFluorescenceProbe,

        [LocalizeDescription("QPCRdsDNABindingDyeExperimentType")]
        QPCRdsDNABindingDye,

        [LocalizeDescription("QPCRFluorescentProbeExperimentType")]
        QPCRFluorescentProbe,

        [LocalizeDescription("ComparativeQuantitation")]
        ComparativeQuantitation,

        [LocalizeDescription("UserDefined")]
        UserDefined
    };

    [TypeConverter(typeof(EnumToDescriptionConverter))]
    public enum ImportMappingArea
    {
        /// <summary>
        /// As in the experiment type enum, Undefined is value 0, the default, with an empty key and
        /// Browsable(false).
        /// </summary>
        [LocalizeDescription("")]
        [Browsable(false)]
        Undefined,

        [LocalizeDescription("ExperimentSetupMappingArea")]
        ExperimentSetup,

        [LocalizeDescription("PlateSetup")]
        PlateSetup,

        [LocalizeDescription("ThermalProfile")]
        ThermalProfileSetup,

        [LocalizeDescription("ThresholdFluorescenceMappingArea")]
        ThresholdFluorescenceSetup,

        [LocalizeDescription("DefaultOpticalModuleMappingArea")]
        DefaultOpticalModuleSetup
    }

    /// <summary>
    /// Values are implicit and follow declaration order from Unmapped = 0, so each Start and End
    /// pair encloses its group numerically: ExperimentSetupFieldsStart is 1, ExperimentType 2,
    /// ExperimentName 3, ExperimentNote 4 and ExperimentSetupFieldsEnd 5. Inserting a member shifts
    /// every later value, and a new field must go between the bounds of its own group.
    /// </summary>
    [TypeConverter(typeof(EnumToDescriptionConverter))]
    public enum LimsDataImportMappingField
    {
        /// <summary>
        /// Unmapped is value 0, the default; unlike Undefined in the other enums it has an empty
        /// key but no Browsable(false), so it stays browsable.
        /// </summary>
        [LocalizeDescription("")]
        Unmapped,

        [Browsable(false)]
        ExperimentSetupFieldsStart,

        [LocalizeDescription("ExperimentTypeMapping")]
        ExperimentType,

        [LocalizeDescription("ExperimentNameMapping")]
        ExperimentName,

        [LocalizeDescription("ExperimentNoteMapping")]
        ExperimentNote,

        [Browsable(false)]
        ExperimentSetupFieldsEnd,

        /// <summary>
        /// Plate fields form two groups, protocol-level fields bounded by 6 and 11 and per-well
        /// fields bounded by 12 and 29, while ImportMappingArea has a single PlateSetup area.
        /// </summary>
        [Browsable(false)]
        PlateProtocolSetupFieldsStart,

        [LocalizeDescription("PlateReferenceDyeMapping")]
        ReferenceDye,

        [LocalizeDescription("PlateAlleleAMapping")]
        AlleleA,

        [LocalizeDescription("PlateAlleleBMapping")]
        AlleleB,

        [LocalizeDescription("PlateQuantityUnitMapping")]
        QuantityUnit,

        [Browsable(false)]
        PlateProtocolSetupFieldsEnd,

        [Browsable(false)]
        PlateWellSetupFieldsStart,
        
        [LocalizeDescription("Well")]
        WellId,

        [LocalizeDescription("WellName")]
        WellName,

        [LocalizeDescription("WellType")]
        WellType,

        [LocalizeDescription("SampleName")]
        SampleName,

        [LocalizeDescription("Dye")]
        DyeName,

        [LocalizeDescription("Target")]
        TargetName,

        [LocalizeDescription("PlateSelectTargetMapping")]
        SelectTarget,

        [LocalizeDescription("PlateStartingAmountMapping")]
        StartingAmount,

        [LocalizeDescription("PlateAFactorOfMapping")]
        AFactorOf,

        [LocalizeDescription("PlateNormalizerDyeMapping")]
        NormalizerDye,

        [LocalizeDescription("PlateBiologicalReplicateMapping")]
        BiologicalReplicate,
        
        [LocalizeDescription("Replicate")]
        AssignReplicateNum,
        
        /// <summary>
        /// TFThreshold_dR, value 25, sits in the per-well group, not in the threshold fluorescence
        /// group below.
        /// </summary>
        [LocalizeDescription("PlateTFThresholdDeltaRMapping")]
        TFThreshold_dR, 
        
        [LocalizeDescription("PlatDNAExtractionNumMapping")]
        DNAExtractionNum,
       
        [LocalizeDescription("PlateAssayNameMapping")]
        AssayName,

        [LocalizeDescription("PlateWellNoteMapping")]
        WellNote,

        [Browsable(false)]
        PlateWellSetupFieldsEnd,

        [Browsable(false)]
        ThermalProfileSetupFieldsStart,

        [LocalizeDescription("ThermalProfileSegmentNumMapping")]
        SegmentNum,

        [LocalizeDescription("Segment")]
        SegmentType,  
        
        [LocalizeDescription("Plateau")]
        PlateauNum,

        [LocalizeDescription("Temperature")]
        Temperature,

        [LocalizeDescription("Duration")]
        PlateauDuration,

        [LocalizeDescription("ThermalProfileCycles")]
        Cycles,

        [LocalizeDescription("DataMarker")]
        DataCollectionMarker,
        
        [LocalizeDescription("ThermalProfileResolutionMapping")]
        Resolution,

        [LocalizeDescription("ThermalProfileSoakTimeMapping")]
        SoakTime,

        [Browsable(false)]
        ThermalProfileSetupFieldsEnd,

        [Browsable(false)]
        ThresholdFluorescenceSetupFieldsStart,

        [LocalizeDescription("TFTargetMapping")]
        TFTarget,

        [LocalizeDescription("TFTermMapping")]
        TFTerm,

        [LocalizeDescription("TFValueMapping")]
        TFValue,

        [Browsable(false)]
        ThresholdFluorescenceSetupFieldsEnd,

        /// <summary>
        /// The last group is bounded by 46 and 49; a field added before the End member stays in
        /// this group.
        /// </summary>
        [Browsable(false)]
        DefaultOpticalModulesSetupFieldsStart,

        [LocalizeDescription("DefaultOpticalModulePathMapping")]
        DefaultOMPath,

        [LocalizeDescription("DefaultOpticalModuleDyeMapping")]
        DefaultOMDye,

        [Browsable(false)]
        DefaultOpticalModulesSetupFieldsEnd
    }  

}
