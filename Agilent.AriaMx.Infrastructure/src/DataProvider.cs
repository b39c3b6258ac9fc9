namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Enum for Column's field Type
    /// </summary>
    public enum ColumnFieldType
    {
        /// <summary>
        /// Empty,non displayinable value
        /// </summary>
        None = 0,
        /// <summary>
        /// Path index value
        /// </summary>
        PathIndex = 1,
        /// <summary>
        /// Plate's index value
        /// </summary>
        PlateIndex = 2,
        /// <summary>
        /// Plate's name value
        /// </summary>
        PlateName = 3,
        /// <summary>
        /// IsChecked status value
        /// </summary>
        IsChecked = 4,
        /// <summary>
        /// WellNamesToDisplay value
        /// </summary>
        WellNamesToDisplay = 5,
        /// <summary>
        /// Replicate value
        /// </summary>
        Replicate = 6,
        /// <summary>
        /// Well value
        /// </summary>
        Well = 7,
        /// <summary>
        /// WellType value
        /// </summary>
        WellType = 8,
        /// <summary>
        /// Sample's name value
        /// </summary>
        SampleName = 9,
        /// <summary>
        /// Dye's name value
        /// </summary>
        Dye = 10,
        /// <summary>
        ///Target's name value
        /// </summary>
        Target = 11,
        /// <summary>
        /// RLast value
        /// </summary>
        RLast = 12,
        /// <summary>
        /// dRLast value
        /// </summary>
        dRLast = 13,
        /// <summary>
        /// RnLast value
        /// </summary>
        RnLast = 14,
        /// <summary>
        /// dRnLast value
        /// </summary>
        dRnLast = 15,
        /// <summary>
        /// RLastByRFirst value
        /// </summary>
        RLastByRFirst = 16,
        /// <summary>
        /// RPre value
        /// </summary>
        RPre = 17,
        /// <summary>
        /// RPost value
        /// </summary>
        RPost = 18,
        /// <summary>
        /// RnPre value
        /// </summary>
        RnPre = 19,
        /// <summary>
        /// RnPost value
        /// </summary>
        RnPost = 20,
        /// <summary>
        /// R Post Minus R Pre value
        /// </summary>
        RPostMinusRPre = 21,
        /// <summary>
        /// Rn Post Minus Rn Pre value
        /// </summary>
        RnPostMinusRnPre = 22,
        /// <summary>
        /// R Post By R Pre value
        /// </summary>
        RPostByRPre = 23,
        /// <summary>
        /// Threshold value
        /// </summary>
        Threshold = 24,
        /// <summary>
        /// BaselineStartCycle value
        /// </summary>
        BaselineStartCycle = 25,
        /// <summary>
        /// BaselineEndCycle  value
        /// </summary>
        BaselineEndCycle = 26,
        /// <summary>
        /// Ct value
        /// </summary>
        Ct = 27,
        /// <summary>
        /// PValues  value
        /// </summary>
        PValues = 28,
        /// <summary>
        /// FinalCall value
        /// </summary>
        FinalCall = 29,
        /// <summary>
        /// Genotype value
        /// </summary>
        Genotype = 30,
        /// <summary>
        /// Quantity value
        /// </summary>
        Quantity = 31,
        /// <summary>
        /// QuantityAverage value
        /// </summary>
        QuantityAverage = 32,
        /// <summary>
        /// QuantitySD value
        /// </summary>
        QuantitySD = 33,
        /// <summary>
        /// RelQtyToStd value
        /// </summary>
        RelQtyToStd = 34,
        /// <summary>
        /// RelQtyToStdAvg value
        /// </summary>
        RelQtyToStdAvg = 35,
        /// <summary>
        /// RelQtyToStdSD value
        /// </summary>
        RelQtyToStdSD = 36,
        /// <summary>
        /// RSq value
        /// </summary>
        RSq = 37,
        /// <summary>
        /// Slope value
        /// </summary>
        Slope = 38,
        /// <summary>
        /// Efficiency value
        /// </summary>
        Efficiency = 39,
        /// <summary>
        /// CtAvgTreatInd value
        /// </summary>
        CtAvgTreatInd = 40,
        /// <summary>
        /// CtSDTreatInd value
        /// </summary>
        CtSDTreatInd = 41,
        /// <summary>
        /// DeltaDeltaCt value
        /// </summary>
        DeltaDeltaCt = 42,
        /// <summary>
        /// RQN value
        /// </summary>
        RQN = 43,
        /// <summary>
        /// RQN_Avg value
        /// </summary>
        RQN_Avg = 44,
        /// <summary>
        /// RQN_SD value
        /// </summary>
        RQN_SD = 45,
        /// <summary>
        /// RQN_Cv value
        /// </summary>
        RQN_Cv = 46,
        /// <summary>
        /// RQC value
        /// </summary>
        RQC = 47,
        /// <summary>
        /// FoldChangeToCalibrator value
        /// </summary>
        FoldChangeToCalibrator = 48,
        /// <summary>
        /// RQC_Avg value
        /// </summary>
        RQC_Avg = 49,
        /// <summary>
        /// RQC_SD value
        /// </summary>
        RQC_SD = 50,
        /// <summary>
        /// RQC_Cv value
        /// </summary>
        RQC_Cv = 51,
        /// <summary>
        /// RQC_Avg_Minus_1 value
        /// </summary>
        RQC_Avg_Minus_1 = 52,
        /// <summary>
        /// RQC_Avg_Plus_1 value
        /// </summary>
        RQC_Avg_Plus_1 = 53,
        /// <summary>
        /// RQC_Avg_Minus_1_Ct_SD value
        /// </summary>
        RQC_Avg_Minus_1_Ct_SD = 54,
        /// <summary>
        /// RQC_Avg_Plus_1_Ct_SD value
        /// </summary>
        RQC_Avg_Plus_1_Ct_SD = 55,
        /// <summary>
        /// MeltSmoothingNumberofPoints value
        /// </summary>
        MeltSmoothingNumberofPoints = 56,
        /// <summary>
        /// MeltNormalization value
        /// </summary>
        MeltNormalization = 57,
        /// <summary>
        /// Tm1 value
        /// </summary>
        Tm1 = 58,
        /// <summary>
        /// Tm2 value
        /// </summary>
        Tm2 = 59,
        /// <summary>
        /// Tm3 value
        /// </summary>
        Tm3 = 60,
        /// <summary>
        /// Tm4 value
        /// </summary>
        Tm4 = 61,
        /// <summary>
        /// Tm5 value
        /// </summary>
        Tm5 = 62,
        /// <summary>
        /// Tm6 value
        /// </summary>
        Tm6 = 63,
        /// <summary>
        /// Distinct value
        /// </summary>
        Distinct = 64,
        /// <summary>
        /// HRMManualCall value
        /// </summary>
        HRMManualCall = 65,
        /// <summary>
        /// NotesDateTime value
        /// </summary>
        NotesDateTime = 66,
        /// <summary>
        /// Notes value
        /// </summary>
        Notes = 67,
        /// <summary>
        /// Segment value
        /// </summary>
        Segment = 68,
        /// <summary>
        /// Plateau value
        /// </summary>
        Plateau = 69,
        /// <summary>
        /// Temperature value
        /// </summary>
        Temperature = 70,
        /// <summary>
        /// Duration value
        /// </summary>
        Duration = 71,
        /// <summary>
        /// Cycles value
        /// </summary>
        Cycles = 72,
        /// <summary>
        /// DataMarker value
        /// </summary>
        DataMarker = 73,
        /// <summary>
        /// TimeStep value
        /// </summary>
        TimeStep = 74,
        /// <summary>
        /// TemperatureStep value
        /// </summary>
        TemperatureStep = 75,
        /// <summary>
        /// Double Check NA value
        /// </summary>
        DoubleCheckNA = 76,
        /// <summary>
        /// Index value
        /// </summary>
        Index = 77,
        /// <summary>
        /// Int Check NA value
        /// </summary>
        IntCheckNA = 78,
        /// <summary>
        /// No Sci2 value
        /// </summary>
        NoSci2 = 79,
        /// <summary>
        /// No Sci3 value
        /// </summary>
        NoSci3 = 80,
        /// <summary>
        /// No Sci4 value
        /// </summary>
        NoSci4 = 81,
        /// <summary>
        /// String Mapped Parameter value
        /// </summary>
        StringMappedParameter = 82,
        /// <summary>
        /// Tagged String value
        /// </summary>
        TaggedString = 83,
        /// <summary>
        /// Very Simple String value
        /// </summary>
        VerySimpleString = 84,
        /// <summary>
        /// Very Simple String HTML value
        /// </summary>
        VerySimpleStringHTML = 85,
        /// <summary>
        /// Well Index value
        /// </summary>
        WellIndex = 86,
        /// <summary>
        /// Well Names value
        /// </summary>
        WellNames = 87,
        /// <summary>
        /// Parameter Name value
        /// </summary>
        ParameterName = 88,
        /// <summary>
        /// Footer value
        /// </summary>
        Footer = 89,
        /// <summary>
        /// MC Result Header value
        /// </summary>
        MCResultHeader = 90,
        /// <summary>
        /// MC Replicate Header value
        /// </summary>
        MCReplicateHeader = 91,
        /// <summary>
        /// Raw Data value
        /// </summary>
        RawData = 92,
        /// <summary>
        /// Experiment Metadata value
        /// </summary>
        ExperimnentMetadata = 93,
        /// <summary>
        /// Quality Flag value
        /// </summary>
        QualityFlag = 94,
        /// <summary>
        /// Comments value
        /// </summary>
        Comments = 95,
        /// <summary>
        /// System value
        /// </summary>
        system = 96,
        /// <summary>
        /// LIMS Out value
        /// </summary>
        LimsOut = 97,
        /// <summary>
        /// Well Color value
        /// </summary>
        WellColor = 98,
        /// <summary>
        /// Mean Temperature value
        /// </summary>
        MeanTempareture = 99,
        /// <summary>
        /// Bound Field value
        /// </summary>
        BoundField = 100,
        /// <summary>
        /// HTML Field value
        /// </summary>
        HTMLField = 101,
        /// <summary>
        /// Target Result Replicate value
        /// </summary>
        TargetResultReplicate = 102,
        /// <summary>
        /// Target Result Well value
        /// </summary>
        TargetResultWell = 103
    }

    /// <summary>
    /// StartCycle is 0 and EndCycle follows as 1. Casting an integer picks the member by that
    /// number.
    /// </summary>
    public enum BaselineCorrectionCycle
    {
        StartCycle = 0,
        EndCycle
    }

    /// <summary>
    /// Values are implicit from 0. Add is 0, so default(ExperimentAction) is Add.
    /// </summary>
    public enum ExperimentAction
    {
        Add,
        Remove,
        /// <summary>
        /// As 2, it is also the value of a cast from 2.
        /// </summary>
        ImportFromLimsDataFile,
        AddExperiment_CreateNewProject
    }

    /// <summary>
    /// Enum for Analysis Selection in Analysis Setting window.
    /// </summary>
    public enum AnalysisSelectionMode
    {
        /// <summary>
        /// For Analysis Criteria section.
        /// </summary>
        AnalysisCriteria,
        /// <summary>
        /// For Plots section.
        /// </summary>
        Plots,
        /// <summary>
        /// For Text Report section.
        /// </summary>
        TextReport,
    }
}
