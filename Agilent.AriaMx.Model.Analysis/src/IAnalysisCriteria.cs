using System;

using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Describes the data used by the PlateAnalysis pipeline to compute the different
    /// AnalysisResults.
    /// This object is passed to the constructor of PlateAnalysis so it cannot change it's
    /// data through the lifetime of this PlateAnalysis.
    /// </summary>
    public interface IAnalysisCriteria : ICloneable, IDisposable
    {
        #region Public Properties
        string ExperimentKey { get; set; }
        bool IsIgnoreMeltAnalysis { get; set; }
        int AmpSegmentNumber { get; }
        int AmpSegmentElementNumber { get; }
        /// <summary>
        /// The amplification segment is read-only here and changes only through SetSegmentData.
        /// </summary>
        SegmentElement AmpSegmentElementType { get; }

        int MeltSegmentNumber { get; }
        int MeltSegmentElementNumber { get; }
        /// <summary>
        /// The melt segment is likewise changed only through SetMeltSegmentData.
        /// </summary>
        SegmentElement MeltSegmentElementType { get; }
        bool UseReplicates { get; set; }
        bool ReplicatesCollectivelyToIndividually { get; set; }
        bool ShowCq { get; set; }
        bool UseSmoothing { get; set; }
        bool MoreLessSetting { get; set; }

        /// <summary>
        /// These background settings together set the threshold: a start and end cycle and a
        /// multiplier of sigma.
        /// </summary>
        bool IsThresholdFluorescenceBackgroundSelected { get; set; }
        int BackgroundThresholdStartCycle { get; set; }
        int BackgroundThresholdEndCycle { get; set; }
        double SigmaMultiplier { get; set; }

        int ConfidenceLevel { get; set; }
        double StandardCurveConfidenceLevel { get; set; }
        bool IsStandardCurveConfidenceLevelEnabled { get; set; }
        DyeEfficiencies DyeEfficiencies { get; set; }

        RQAnalysisMode RQAnalysisMode { get; set; }
        bool IsStandardCurveSynchronizeToCQResult { get; set; }
        
        /// <summary>
        /// Baseline cycles stored per plate position and optical path;
        /// RegenerateBaselineCorrectionData rebuilds them for new plate dimensions.
        /// </summary>
        Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> BaselineCorrectionData { get; set; }
        Agilent.AriaMx.ModelNew.Analysis.AlleleDiscriminationAnalysis AlleleDiscriminationAnalysisSettings { get; set; }
        bool IsBaselineCorrectionDataChanged { get; set; }
        
        // The follows are the ids for the Well to be processed
        // This should not be part of AnalysisCriteria since it is NOT TRUE
        // that analysis are working on a per well basis per analysis criteria.
        string WellType { get; set; }
        /// <summary>
        /// These identify the well being processed, even though an analysis covers more than one
        /// well.
        /// </summary>
        string ReplicateWellID { get; set; }
        string Target { get; set; }
        HRMManualCallData HRMManualCallData { get; set; }
        CrosstalkCorrectionData CrosstalkCorrectionData { get; set; }
		#endregion

        #region Events
        /// <summary>
        /// Event Handler for when the Threshold analysis setting is changed
        /// </summary>
        event EventHandler ThresholdAnalysisSettingChanged;

        /// <summary>
        /// Event Handler for when the Segment is changed
        /// </summary>
        event EventHandler SegmentChanged;

        /// <summary>
        /// Event Handler for when the Melt Segment is changed
        /// </summary>
        event EventHandler MeltSegmentChanged;

        /// <summary>
        /// Event Handler for when the Smoothing usage is changed
        /// </summary>
        event EventHandler SmoothingUsageChanged;

        /// <summary>
        /// Event Handler for when the Confidence level changed
        /// </summary>
        event EventHandler ConfidenceLevelChanged;

        /// <summary>
        /// Event Handler for when the replicate usage changed
        /// </summary>
        event EventHandler ReplicateUsageChanged;

        /// <summary>
        /// Raised when the adaptive baseline start or end cycle changes.
        /// </summary>
        event EventHandler AdaptiveBaselineCorrectionCycleChanged;
        #endregion

        #region Public Methods
        // Copies all the properties of the passed in interface, by this interface
        void CopyFrom(IAnalysisCriteria sourceData);

        // Sets the segment properties
        void SetSegmentData(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType);

        // Sets the melt segment properties
        void SetMeltSegmentData(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType);

        /// <summary>
        /// Holds arbitrary objects by key, which callers must cast back themselves.
        /// </summary>
        object GetApplicationData(string key);

        void SetApplicationData(string key, object appData);

        void UpdateThresholdAnalysisSettings();

        void RegenerateBaselineCorrectionData(
            int width,
            int height,
            int startBoundaryWidthIndex,
            int startBoundaryHeightIndex,
            int boundaryWidth,
            int boundaryHeight);
        void Reset();
        void CheckFilterSetInPlateSetup(Agilent.AriaMx.ModelNew.PlateSetup.IPlateProtocolModel model, bool hasData = false);
        /// <summary>
        /// Changes UseReplicates without triggering a recompute of the analysis results.
        /// </summary>
        void SetUseReplicatesWithoutComputeAnalysisResult(bool flag);

        #endregion
    }
}
