namespace Agilent.AriaMx.Configuration
{
    #region public enums

    /// <summary>
    /// designates the analysis mode of an experiment result
    /// </summary>
    public enum AnalysisMode
    {
        /// <summary>
        /// default: group analysis by experiment
        /// </summary>
        Experiment = 0,
        /// <summary>
        /// group analysis by target
        /// </summary>
        Target,
        /// <summary>
        /// group analysis by better of eithe rExperiment ot Target
        /// </summary>
        Consolidated,
        /// <summary>
        /// group analysis by plate: one chart view per plate of the run data
        /// </summary>
        Data,

        /// <summary>
        /// group analysis by well
        /// </summary>
        Well,

        /// <summary>
        /// group analysis by dye
        /// </summary>
        Dye,

        /// <summary>
        /// group error bars by sample
        /// </summary>
        BY_SAMPLE,

        /// <summary>
        /// group error bars by target
        /// </summary>
        BY_TARGET,

        /// <summary>
        /// relative quantitation against a single standard
        /// </summary>
        SingleStandardRelativeQuantitation,

        /// <summary>
        /// relative quantitation against a standard curve
        /// </summary>
        StandardCurveRelativeQuantitation,

        /// <summary>
        /// absolute quantitation against a standard curve
        /// </summary>
        AbsoluteQuantitation,

        /// <summary>
        /// quantification without the dummy (placeholder) wells
        /// </summary>
        QuantificationWithoutDummy,

        /// <summary>
        /// group analysis by the data of each well
        /// </summary>
        WellData
    }


    /// <summary>
    /// delceares the protocol types supported bye the software
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// delceares the protocol types supported bye the software
        /// </summary>
        [global::System.ComponentModel.Description("QPCR")]
        QPCRFluorescentProbe = 0,
        /// <summary>
        /// delceares the protocol types supported bye the software
        /// </summary>
        [global::System.ComponentModel.Description("QPCR")]
        QPCRdsDNABindingDye,
        /// <summary>
        /// delceares the protocol types supported bye the software
        /// </summary>
        [global::System.ComponentModel.Description("Comparative Quantitation")]
        ComparativeQuantitation,
        /// <summary>
        /// Several members share one Description text: "QPCR" for both QPCR members and "Self Test"
        /// for every self-test member. So a description names a display group and cannot be mapped
        /// back to a single member. After the first member the values are implicit and consecutive,
        /// which makes this one 3. Inserting or reordering a member above it renumbers every member
        /// below.
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Real Time")]
        AlleleDiscriminationRealTime,
        /// <summary>
        /// delceares the  Plate Read protocol for AD
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Plate Read")]
        AlleleDiscriminationPlateRead,

        /// <summary>
        /// Device Qualification test
        /// </summary>
        [global::System.ComponentModel.Description("Instrument Qualification Test")]
        QualificationTestResults,
        /// <summary>
        /// Self test protocol that has 3 step - 96 well QPCR run (FP)
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3StepQPCRResults,
        /// <summary>
        /// Self test protocol with 120 cycles - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest120CycleResults,
        /// <summary>
        /// Self test protocol with 3 step (120 cycles) - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3QPCR120CycleResults,
        /// <summary>
        /// Self test protocol with 3 step + meltcurve - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3QPCRMeltCurveResults,
        /// <summary>
        /// Self test protocl with 2 step - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3QPCR2StepResults,
        /// <summary>
        /// Self test protocol within 120 cycles + meltcurve - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest120CycleMeltCurveResults,

        /// <summary>
        /// Self test protocol with 120 cycles + temperature gradient - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest120CycleGradientResults,
        /// <summary>
        /// Self test protocol with meltcurve + temperature gradient - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTestMeltCurveGradientResults,
        /// <summary>
        /// Self test protocol with 3step +120Cycle + meltcurve -96 well FP
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3QPCRCycleResults,
        /// <summary>
        /// Self test protocol with 3step + 120Cycle +meltcurve - 96 well FP
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3QPCRCycleMeltcurveResults,
        /// <summary>
        /// Self test protocol with 3step + meltcurve + temperature gradient - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest3QPCRMeltGradientResults,
        /// <summary>
        /// Self test protocol with 3 step + 120 cycyles + termerature gradient - 96 well FP run
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        selfTest3QPCRCycleGradientResults,
        /// <summary>
        /// Self test protocol with a step + 120 + meltcurve +temperature gradient - 96 well FP
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTestCycleMeltGradientResults,
        /// <summary>
        /// Self test protocol with meltcurve - 96 well FP
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTestMeltCurveResults,
        /// <summary>
        /// Self test protocol with temperature gradient - 96 well FP
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTestGradientResults,
        /// <summary>
        /// Self test protocol containing 3step QPCR, 120cycles, meltcurve and gradient (QPCR + DSDNA) - 96 well plate FP
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        AllSelfTestResults,        
        /// <summary>
        /// Sets to empty - Not used
        /// </summary>
        [global::System.ComponentModel.Description("")]
        NULL,
        /// <summary>
        /// Protocol is set to UserDefined
        /// </summary>
        [global::System.ComponentModel.Description("User Defined")]
        UserDefined,

        /// <summary>
        /// This member is 24, after UserDefined at 23, and HRMCalibrationPlate follows at 25.
        /// Adding new members only at the end, as here, keeps the numbers of earlier members
        /// unchanged wherever a protocol type is stored or compared as an integer. NULL has an
        /// empty Description, so a list built from descriptions shows blank text for it.
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Fluorescence Probe")]
        AlleleDiscriminationFluorescenceProbe,

        /// <summary>
        /// HRM calibration protocol self test
        /// </summary>
        [global::System.ComponentModel.Description("HRM Calibration Plate")]
        HRMCalibrationPlate,

        /// <summary>
        /// Quantitative PCR, whatever the chemistry
        /// </summary>
        [global::System.ComponentModel.Description("Quantitative PCR")]
        QuantitativePCR,

        /// <summary>
        /// Allele discrimination, real time or plate read
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination")]
        AlleleDiscrimination,

        /// <summary>
        /// Calibration plate of an allele discrimination experiment
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Calibration")]
        AlleleDiscriminationCalibration,

        /// <summary>
        /// Plate read (end point) protocol
        /// </summary>
        [global::System.ComponentModel.Description("Plate Read")]
        PlateRead,

        /// <summary>
        /// Experimental protocol that combines a standard curve with allele discrimination
        /// </summary>
        [global::System.ComponentModel.Description("Standard Curve Allele Experimental")]
        StandardCurveAlleleExperimental,

        /// <summary>
        /// End point (plate read) quantitative experiment
        /// </summary>
        [global::System.ComponentModel.Description("End Point")]
        EndPoint,

        /// <summary>
        /// Real time PCR experiment
        /// </summary>
        [global::System.ComponentModel.Description("Real Time PCR")]
        RealTimePCR,

        /// <summary>
        /// Real time PCR experiment with a melt curve
        /// </summary>
        [global::System.ComponentModel.Description("Real Time Melt")]
        RealTimeMelt,

        /// <summary>
        /// Generic real time allele discrimination
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Real Time")]
        AlleleDiscriminationRealTimeGeneric,

        /// <summary>
        /// Gene quantification protocol
        /// </summary>
        [global::System.ComponentModel.Description("Gene Quantification")]
        GeneQuantificationProt,

        /// <summary>
        /// Allelic discrimination protocol
        /// </summary>
        [global::System.ComponentModel.Description("Allelic Discrimination")]
        AllelicDiscriminationProt,

        /// <summary>
        /// SNP genotyping protocol
        /// </summary>
        [global::System.ComponentModel.Description("SNP Genotyping")]
        SNP_GenotypingProt,

        /// <summary>
        /// SNV genotyping protocol
        /// </summary>
        [global::System.ComponentModel.Description("SNVs Genotyping")]
        SNVsGenotypingProt,

        /// <summary>
        /// High resolution melt experiment
        /// </summary>
        [global::System.ComponentModel.Description("High Resolution Melt")]
        HRM,

        /// <summary>
        /// Generic high resolution melt protocol, 96 wells
        /// </summary>
        [global::System.ComponentModel.Description("HRM")]
        GenericHRMProtocol,

        /// <summary>
        /// High resolution melt protocol, 96 wells
        /// </summary>
        [global::System.ComponentModel.Description("HRM")]
        HRMProtocol,

        /// <summary>
        /// Generic high resolution melt protocol, 384 wells
        /// </summary>
        [global::System.ComponentModel.Description("HRM")]
        GenericHRM384Protocol,

        /// <summary>
        /// High resolution melt protocol, 384 wells
        /// </summary>
        [global::System.ComponentModel.Description("HRM")]
        HRM384Protocol,

        /// <summary>
        /// Self test protocol
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SelfTest,

        /// <summary>
        /// Allele discrimination with quantitation
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination And Quantitation")]
        AlleleDiscriminationAndQuantitation,

        /// <summary>
        /// Allele discrimination with quantitation on FAM
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination And Quantitation FAM")]
        AlleleDiscriminationAndQuantitationFAM,

        /// <summary>
        /// Power calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        PowerCal,

        /// <summary>
        /// Verification calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        VerifiCal,

        /// <summary>
        /// DNA binding dye analysis
        /// </summary>
        [global::System.ComponentModel.Description("QPCR")]
        BindingDyeAnalysis,

        /// <summary>
        /// SNP QC curve check
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        SNPQCDRCCurvePlus,

        /// <summary>
        /// Quick start pre-run check
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        QuickstartPreRunCheck,

        /// <summary>
        /// Quick start post-run check
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        QuickstartPostRunCheck,

        /// <summary>
        /// Quick start filter calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        QuickstartFilterCalibration,

        /// <summary>
        /// Quick start alignment
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        QuickstartAlignment,

        /// <summary>
        /// LED power calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        LEDPowerCal,

        /// <summary>
        /// Radiometric calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        RadiometricCal,

        /// <summary>
        /// Offset calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        OffsetCal,

        /// <summary>
        /// Region of interest calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        ROICal,

        /// <summary>
        /// Component calibration
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        ComponentCal,

        /// <summary>
        /// Verification QC
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        VerifiQC,

        /// <summary>
        /// Verification pre-run check
        /// </summary>
        [global::System.ComponentModel.Description("Self Test")]
        VerifiPreRunCheck,

        /// <summary>
        /// Quick start quantitative PCR
        /// </summary>
        [global::System.ComponentModel.Description("Quantitative PCR")]
        QuantitativePCR_Quick,

        /// <summary>
        /// Quick start allele discrimination
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination")]
        Allelic_Discrimination_Quick,

        /// <summary>
        /// An experiment monitored on the instrument (not set up on this computer)
        /// </summary>
        [global::System.ComponentModel.Description("Monitor")]
        Monitor,

        /// <summary>
        /// High resolution melt with plate quantitation
        /// </summary>
        [global::System.ComponentModel.Description("High Resolution Melt And Plate Quantitation")]
        HighResolutionMeltAndPlateQuant,

        /// <summary>
        /// Thermal profile only
        /// </summary>
        [global::System.ComponentModel.Description("Thermal Profile")]
        ThermalProfile,

        /// <summary>
        /// Tm calling (melt temperature)
        /// </summary>
        [global::System.ComponentModel.Description("Tm")]
        Tm,

        /// <summary>
        /// Thermal cycling only
        /// </summary>
        [global::System.ComponentModel.Description("Thermal")]
        Thermal,

        /// <summary>
        /// Post-run
        /// </summary>
        [global::System.ComponentModel.Description("Post Run")]
        PostRun,

        /// <summary>
        /// Cycling
        /// </summary>
        [global::System.ComponentModel.Description("Cycle")]
        Cycle,

        /// <summary>
        /// Absolute quantitation, multicomponent
        /// </summary>
        [global::System.ComponentModel.Description("Absolute Quantitation Multicomponent")]
        AQ_MultiComponent,

        /// <summary>
        /// Absolute quantification
        /// </summary>
        [global::System.ComponentModel.Description("Absolute Quantification")]
        AbsoluteQuantification,

        /// <summary>
        /// Allele discrimination with alleles A and B
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination")]
        AlleleDiscriminationAB,

        /// <summary>
        /// Allele discrimination with quantification
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Quantification")]
        AlleleDiscriminationQuantification,

        /// <summary>
        /// End point genotyping
        /// </summary>
        [global::System.ComponentModel.Description("End Point Genotyping")]
        EndpointGenotyping,

        /// <summary>
        /// Generic data
        /// </summary>
        [global::System.ComponentModel.Description("Generic Data")]
        GenericData,

        /// <summary>
        /// Melt curve experiment
        /// </summary>
        [global::System.ComponentModel.Description("Melt")]
        Melt,

        /// <summary>
        /// Melt curve
        /// </summary>
        [global::System.ComponentModel.Description("Melt Curve")]
        MeltCurve,

        /// <summary>
        /// Presence/absence
        /// </summary>
        [global::System.ComponentModel.Description("Presence Absence")]
        Presence_Absence,

        /// <summary>
        /// Quantitative RT-PCR
        /// </summary>
        [global::System.ComponentModel.Description("QRT-PCR")]
        QRTPCR,

        /// <summary>
        /// Quantification
        /// </summary>
        [global::System.ComponentModel.Description("Quantification")]
        Quantification,

        /// <summary>
        /// Quantitative and qualitative display
        /// </summary>
        [global::System.ComponentModel.Description("Quantitative Qualitative")]
        QuantitativeQualitativeDisplay,

        /// <summary>
        /// Relative quantitation without a reference
        /// </summary>
        [global::System.ComponentModel.Description("Relative Quantitation")]
        RelativeQuantitationNone,

        /// <summary>
        /// Results review
        /// </summary>
        [global::System.ComponentModel.Description("Results Review")]
        ResultsReview,

        /// <summary>
        /// Standard curve
        /// </summary>
        [global::System.ComponentModel.Description("Standard Curve")]
        StandardCurve,

        /// <summary>
        /// Thermal preference
        /// </summary>
        [global::System.ComponentModel.Description("Thermal Preference")]
        ThermalPreference,

        /// <summary>
        /// User defined optical
        /// </summary>
        [global::System.ComponentModel.Description("User Defined Optical")]
        UserDefinedCFXOptical,

        /// <summary>
        /// Absolute quantitation
        /// </summary>
        [global::System.ComponentModel.Description("Absolute Quantitation")]
        AbsoluteQuantitation,

        /// <summary>
        /// Allele discrimination with a DNA binding dye
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Dye Based")]
        AlleleDiscriminationDyeBased,

        /// <summary>
        /// Genotyping with a DNA binding dye
        /// </summary>
        [global::System.ComponentModel.Description("Genotyping Dye Based")]
        GenotypingDyeBased,

        /// <summary>
        /// User defined (another software's format)
        /// </summary>
        [global::System.ComponentModel.Description("User Defined")]
        UserDefinedMSC,

        /// <summary>
        /// Discretionary, three steps
        /// </summary>
        [global::System.ComponentModel.Description("Discretionary 3 Step")]
        Discretionary3Step,

        /// <summary>
        /// Discretionary, two steps
        /// </summary>
        [global::System.ComponentModel.Description("Discretionary 2 Step")]
        Discretionary2Step,

        /// <summary>
        /// Quantitative PCR, three steps
        /// </summary>
        [global::System.ComponentModel.Description("Quantitative PCR 3 Step")]
        QuantitativePCR3Step,

        /// <summary>
        /// Quantitative PCR, two steps
        /// </summary>
        [global::System.ComponentModel.Description("Quantitative PCR 2 Step")]
        QuantitativePCR2Step,

        /// <summary>
        /// Protocol type AD FMProbe, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("AD FMProbe")]
        AD_FMProbe,

        /// <summary>
        /// Protocol type AFTASsay, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("AFTASsay")]
        AFTASsay,

        /// <summary>
        /// Protocol type ALLELE DISCRIMINATION FLUORESCENCE PROBE 10, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("ALLELE DISCRIMINATION FLUORESCENCE PROBE 10")]
        ALLELE_DISCRIMINATION_FLUORESCENCE_PROBE_10,

        /// <summary>
        /// Protocol type Allele, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allele")]
        Allele,

        /// <summary>
        /// Protocol type Allele Discrimination Fluorescence Probe User Def, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Fluorescence Probe User Def")]
        AlleleDiscriminationFluorescenceProbeUserDef,

        /// <summary>
        /// Protocol type Allele Discrimination Genotyping, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination Genotyping")]
        AlleleDiscriminationGenotyping,

        /// <summary>
        /// Protocol type Allele Discrimination No Probe, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allele Discrimination No Probe")]
        AlleleDiscriminationNoProbe,

        /// <summary>
        /// Protocol type Allele Plate, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allele Plate")]
        AllelePlate,

        /// <summary>
        /// Protocol type Allele Fluorescent Probe, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allele Fluorescent Probe")]
        Allele_Fluorescent_Probe,

        /// <summary>
        /// Protocol type Allelic Discriminntion Fluorescent Probe, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Allelic Discriminntion Fluorescent Probe")]
        AllelicDiscriminntionFluorescentProbe,

        /// <summary>
        /// Protocol type Any Protocol Type, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Any Protocol Type")]
        AnyProtocolType,

        /// <summary>
        /// Protocol type Bin Dye With HRM, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Bin Dye With HRM")]
        BinDyeWithHRM,

        /// <summary>
        /// Protocol type CNVFluorescence Probe, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("CNVFluorescence Probe")]
        CNVFluorescenceProbe,

        /// <summary>
        /// Protocol type Cell Cycle Assay, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Cell Cycle Assay")]
        CellCycleAssay,

        /// <summary>
        /// Protocol type Classic, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Classic")]
        Classic,

        /// <summary>
        /// Protocol type Dissociation, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Dissociation")]
        Dissociation,

        /// <summary>
        /// Protocol type End Point Analysis, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("End Point Analysis")]
        EndPointAnalysis,

        /// <summary>
        /// Protocol type FMProbe, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("FMProbe")]
        FMProbe,

        /// <summary>
        /// Protocol type Gene Scan, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Gene Scan")]
        GeneScan,

        /// <summary>
        /// Protocol type General Purpose, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("General Purpose")]
        GeneralPurpose,

        /// <summary>
        /// Protocol type HCPProtocol, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("HCPProtocol")]
        HCPProtocol,

        /// <summary>
        /// Protocol type Melt Curve Allele Discrimination, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Melt Curve Allele Discrimination")]
        MeltCurveAlleleDiscrimination,

        /// <summary>
        /// Protocol type Melt Curve HRM, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Melt Curve HRM")]
        MeltCurveHRM,

        /// <summary>
        /// Protocol type Multi Melt Run Protocol, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Multi Melt Run Protocol")]
        MultiMeltRunProtocol,

        /// <summary>
        /// Protocol type Network Test Run, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Network Test Run")]
        NetworkTestRun,

        /// <summary>
        /// Protocol type No Amplif No Melt High Res Melt Protocol, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("No Amplif No Melt High Res Melt Protocol")]
        NoAmplifNoMeltHighResMeltProtocol,

        /// <summary>
        /// Protocol type No Amplification Data, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("No Amplification Data")]
        NoAmplificationData,

        /// <summary>
        /// Protocol type Post Read High Resolution Melt, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Post Read High Resolution Melt")]
        PostReadHighResolutionMelt,

        /// <summary>
        /// Protocol type QPCR, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("QPCR")]
        QPCR,

        /// <summary>
        /// Protocol type QUANTIFICATION 7, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("QUANTIFICATION 7")]
        QUANTIFICATION_7,

        /// <summary>
        /// Protocol type QUANTITATION STANDARD 0, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("QUANTITATION STANDARD 0")]
        QUANTITATION_STANDARD_0,

        /// <summary>
        /// Protocol type Qualification, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Qualification")]
        Qualification,

        /// <summary>
        /// Protocol type Qualification Test, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Qualification Test")]
        QualificationTest,

        /// <summary>
        /// Protocol type Qualification Test, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Qualification Test")]
        Qualification_Test,

        /// <summary>
        /// Protocol type Quantitation, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Quantitation")]
        Quantitation,

        /// <summary>
        /// Protocol type SNPTyping, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("SNPTyping")]
        SNPTyping,

        /// <summary>
        /// Protocol type SQ, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("SQ")]
        SQ,

        /// <summary>
        /// Protocol type Std Curve, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Std Curve")]
        StdCurve,

        /// <summary>
        /// Protocol type Tm Genotyping, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Tm Genotyping")]
        TmGenotyping,

        /// <summary>
        /// Protocol type Unassigned, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Unassigned")]
        Unassigned,

        /// <summary>
        /// Protocol type Unknown, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Unknown")]
        Unknown,

        /// <summary>
        /// Protocol type Unused, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Unused")]
        Unused,

        /// <summary>
        /// Protocol type Variant Calling, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("Variant Calling")]
        VariantCalling,

        /// <summary>
        /// Protocol type q PCR, as the experiment code names it
        /// </summary>
        [global::System.ComponentModel.Description("q PCR")]
        qPCR,

        /// <summary>
        /// Protocol type Copy Number Variation, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Copy Number Variation")]
        CopyNumberVariation,

        /// <summary>
        /// Protocol type End Point Heterozygosity Assay, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("End Point Heterozygosity Assay")]
        EndPointHeterozygosityAssay,

        /// <summary>
        /// Protocol type Eva Green HRMCall, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Eva Green HRMCall")]
        EvaGreenHRMCall,

        /// <summary>
        /// Protocol type Eva Green HRMGenotyping, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Eva Green HRMGenotyping")]
        EvaGreenHRMGenotyping,

        /// <summary>
        /// Protocol type Eva Green HRMScreening, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Eva Green HRMScreening")]
        EvaGreenHRMScreening,

        /// <summary>
        /// Protocol type Gene Expression Continuous, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Gene Expression Continuous")]
        GeneExpressionContinuous,

        /// <summary>
        /// Protocol type HRMCall, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("HRMCall")]
        HRMCall,

        /// <summary>
        /// Protocol type HRMGenotype Indel, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("HRMGenotype Indel")]
        HRMGenotypeIndel,

        /// <summary>
        /// Protocol type HRMGenotype SNP, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("HRMGenotype SNP")]
        HRMGenotypeSNP,

        /// <summary>
        /// Protocol type HRMScreening, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("HRMScreening")]
        HRMScreening,

        /// <summary>
        /// Protocol type Multiplex Quantitation, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Multiplex Quantitation")]
        MultiplexQuantitation,

        /// <summary>
        /// Protocol type Mutation Detection, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Mutation Detection")]
        MutationDetection,

        /// <summary>
        /// Protocol type Qualitative End Point, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Qualitative End Point")]
        QualitativeEndPoint,

        /// <summary>
        /// Protocol type Qualitative End Point Quant, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Qualitative End Point Quant")]
        QualitativeEndPointQuant,

        /// <summary>
        /// Protocol type Qualitative Melt, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Qualitative Melt")]
        QualitativeMelt,

        /// <summary>
        /// Protocol type Quantitative Plate Read, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Quantitative Plate Read")]
        QuantitativePlateRead,

        /// <summary>
        /// Protocol type Sample In Well End, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Sample In Well End")]
        SampleInWellEnd,

        /// <summary>
        /// Protocol type Sample Quantitation, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Sample Quantitation")]
        SampleQuantitation,

        /// <summary>
        /// Protocol type Contact Temperature, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("Contact Temperature")]
        ContactTemperature,

        /// <summary>
        /// Protocol type QBTest, as the analysis code names it
        /// </summary>
        [global::System.ComponentModel.Description("QBTest")]
        QBTest
    }

    #endregion

    #region public interface
    /// <summary>
    /// Configuration interface
    /// </summary>
    public interface IAriaMxConfigurationService
    {
        /// <summary>
        /// Gets the application configuration.
        /// </summary>
        /// <value>The application configuration.</value>
        System.Configuration.Configuration ApplicationConfiguration { get; }

        /// <summary>
        /// Gets an application setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>the application settings associated with the key</returns>
        string GetAppSetting(string key);

        /// <summary>
        /// Sets the App setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>true if succeeded, false otherwise</returns>
        bool SetAppSetting(string key, string value);

        /// <summary>
        /// Saves the configuration
        /// </summary>
        /// <param name="mode">The save mode.</param>
        /// <returns> true if succeeded, false otherwise</returns>
        bool Save(System.Configuration.ConfigurationSaveMode mode);
    }

    #endregion
}
