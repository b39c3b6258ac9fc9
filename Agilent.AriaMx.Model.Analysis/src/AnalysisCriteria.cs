namespace Agilent.AriaMx.Model.Analysis
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.ModelNew.Analysis;
    using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
    using Agilent.AriaMx.Util;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// This is the class that contains all the data that are required to analyze
    /// the resulting fluorescence data.
    /// </summary>
    public class AnalysisCriteria : NotificationObject, IAnalysisCriteria, ICloneable, IDisposable, IXmlSerializable
    {
        #region Constants
        private const string ANALYSIS_CRITERIA = "AnalysisCriteria";
        private const string ANALYSIS_CRITERIA_CS = "AnalysisCriteria.cs";

        private const string AMP_SEGMENT_NUMBER = "AmpSegmentNumber";
        private const string AMP_SEGMENT_ELEMENT_NUMBER = "AmpSegmentElementNumber";
        private const string AMP_SEGMENT_ELEMENT_TYPE = "AmpSegmentElementType";

        private const string MELT_SEGMENT_NUMBER = "MeltSegmentNumber";
        private const string MELT_SEGMENT_ELEMENT_NUMBER = "MeltSegmentElementNumber";
        private const string MELT_SEGMENT_ELEMENT_TYPE = "MeltSegmentElementType";

        private const string USE_REPLICATES = "UseReplicates";
        private const string SHOW_CQ = "ShowCq";
        private const string USE_SMOOTHING = "UseSmoothing";
        private const string MORE_LESS_SETTING = "MoreLessSetting";
        private const string IS_THRESHOLD_FLUORESCENCE_BACKGROUND_SELECTED = "IsThresholdFluorescenceBackgroundSelected";
        private const string BACKGROUND_THRESHOLD_START_CYCLE = "BackgroundThresholdStartCycle";
        private const string BACKGROUND_THRESHOLD_END_CYCLE = "BackgroundThresholdEndCycle";
        private const string SIGMA_MULTIPLIER = "SigmaMultiplier";
        private const string CONFIDENCE_LEVEL = "ConfidenceLevel";
        private const string STANDARD_CURVE_CONFIDENCE_LEVEL = "StandardCurveConfidenceLevel";
        private const string IS_STANDARD_CURVE_CONFIDENCE_LEVEL_ENABLED = "IsStandardCurveConfidenceLevelEnabled";
        private const string RQ_ANALYSIS_MODE = "RQAnalysisMode";
        private const string IS_STANDARD_CURVE_SYNCHRONIZE_TO_CQ_RESULT = "IsStandardCurveSynchronizeToCQResult";

        private const string WELL_TYPE = "WellType";
        private const string REPLICATE_WELL_ID = "ReplicateWellID";
        private const string TARGET = "Target";

        private const string OPTICAL_PATH = "OpticalPath";

        private const string BASELINE_CORRECTION_DATA = "BaselineCorrectionData";

        private const string ALLELE_DISCRIMINATION_ANALYSIS = "AlleleDiscriminationAnalysis";
        private const string HRM_MANUAL_CALL_DATA = "HRMManualCallData";

        private const string CROSSTALK_CORRECTION = "CrosstalkCorrection";

        public const string DYE_EFFICIENCIES = "DyeEfficiencies";

        private const string APPLICATION_DATA = "ApplicationData";
        private const string APP_DATA = "AppData";
        private const string COUNT = "Count";
        public const string KEY = "Key";
        public const string VALUE = "Value";
        private const string AMP_PLOTS = "AmpPlots";
        private const string TYPE_ASSEMBLY_QUALIFIED_NAME = "TypeAssemblyQualifedName";

        public const double DEFAULT_CONFIDENCE_LEVEL = 99;

        #endregion

        #region Fields

        private bool m_useReplicates;

        private bool m_replicatesCollectivelyToIndividually;

        private bool m_showCq;

        private bool m_useSmoothing;

        private bool m_moreLessSetting;

        private bool m_isThresholdFluorescenceBackgroundSelected;

        private int m_backgroundThresholdStartCycle;

        private int m_backgroundThresholdEndCycle;

        private double m_sigmaMultiplier;
        
        private DyeEfficiencies m_efficiencies;

        private Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> m_baselineCorrectionData;

        private int m_confidenceLevel;

        private IExperimentService m_experimentService;

        private RQAnalysisMode m_RQAnalysisMode;

        /// <summary>
        /// We need to know whether there is any data in well.
        /// Then we can get the crosstalk value in filterset.
        /// </summary>
        private bool m_hasData;

        private readonly Hashtable r_applicationData = new Hashtable();
        #endregion

        #region Constructor

        public AnalysisCriteria()
        {
            AmpSegmentNumber = -1;
            AmpSegmentElementNumber = -1;
            MeltSegmentNumber = -1;
            MeltSegmentElementNumber = -1;

            // These defaults must match Initialize, which Reset uses to restore the same state.
            m_backgroundThresholdStartCycle = 5;
            m_backgroundThresholdEndCycle = 9;
            m_sigmaMultiplier = 10;
            m_useSmoothing = true;

            m_isThresholdFluorescenceBackgroundSelected = true;

            m_useReplicates = true;
            m_baselineCorrectionData = GenerateDefaultBaselineCorrectionData();

            m_RQAnalysisMode = RQAnalysisMode.DeltaCt;

            // DyeEfficiencies will be set after AnalysisCriteria is copied.
            m_efficiencies = new DyeEfficiencies();
            m_confidenceLevel = 99;

            AlleleDiscriminationAnalysisSettings = new AlleleDiscriminationAnalysis();
            HRMManualCallData = new HRMManualCallData();
            m_RQAnalysisMode = Agilent.AriaMx.Model.Analysis.RQAnalysisMode.DeltaCt;
            IsStandardCurveSynchronizeToCQResult = false;
            StandardCurveConfidenceLevel = DEFAULT_CONFIDENCE_LEVEL;
            IsStandardCurveConfidenceLevelEnabled = false;
            IsIgnoreMeltAnalysis = false;
            
            CrosstalkCorrectionData = new CrosstalkCorrectionData();

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ExperimentKey these analysis criteria belong to.
        /// This is not serialized to the experiment xml.
        /// </summary>
        public string ExperimentKey
        {
            get;
            set;
        }

        public bool IsIgnoreMeltAnalysis
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the segment number of the amplification segment that this target belongs to.
        /// </summary>
        public int AmpSegmentNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the segment element number of the measuring step.
        /// </summary>
        public int AmpSegmentElementNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the segment element type of the measuring step.
        /// </summary>
        public SegmentElement AmpSegmentElementType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the segment number of the melt segment that this target belongs to.
        /// </summary>
        public int MeltSegmentNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the segment element number of the measuring step.
        /// </summary>
        public int MeltSegmentElementNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the segment element type of the measuring step.
        /// This should be melting or measuring.
        /// </summary>
        public SegmentElement MeltSegmentElementType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use replicates.
        /// If this value is changed then event will be raised.
        /// </summary>
        public bool UseReplicates
        {
            get
            {
                return m_useReplicates;
            }

            set
            {
                if (value != m_useReplicates)
                {
                    m_useReplicates = value;
                    RaisePropertyChanged(USE_REPLICATES);
                    OnReplicateUsageChanged();
                }
            }
        }

        /// <summary>
        /// Determine whether to calculate the new Replicates
        /// </summary>
        public bool ReplicatesCollectivelyToIndividually
        {
            get
            {
                return m_replicatesCollectivelyToIndividually;
            }

            set
            {
                if (m_replicatesCollectivelyToIndividually != value)
                {
                        m_replicatesCollectivelyToIndividually = value;
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to show CQ.
        /// If this value is changed then event will be raised.
        /// </summary>
        public bool ShowCq
        {
            get
            {
                return m_showCq;
            }

            set
            {
                if (value != m_showCq)
                {
                    m_showCq = value;
                    RaisePropertyChanged(SHOW_CQ);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a segmented line graph view is needed.
        /// When the application started, this value is initialized with the value from the settings.
        /// This is a hybrid setting about the amplification plot view. Just leave it in the analysis criteria class.
        /// If this value is changed then event will be raised.
        /// </summary>
        public bool MoreLessSetting
        {
            get
            {
                return m_moreLessSetting;
            }

            set
            {
                if (m_moreLessSetting == value)
                {
                    return;
                }

                m_moreLessSetting = value;
                RaisePropertyChanged(MORE_LESS_SETTING);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to use smoothing.
        /// If this value is changed then event will be raised.
        /// </summary>
        public bool UseSmoothing
        {
            get
            {
                return m_useSmoothing;
            }

            set
            {
                if (m_useSmoothing == value)
                {
                    return;
                }

                m_useSmoothing = value;
                RaisePropertyChanged(USE_SMOOTHING);
                OnSmoothingUsageChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is threshold fluorescence background is selected.
        /// </summary>
        public bool IsThresholdFluorescenceBackgroundSelected
        {
            get
            {
                return m_isThresholdFluorescenceBackgroundSelected;
            }

            set
            {
                if (m_isThresholdFluorescenceBackgroundSelected == value)
                {
                    return;
                }

                m_isThresholdFluorescenceBackgroundSelected = value;
                RaisePropertyChanged(IS_THRESHOLD_FLUORESCENCE_BACKGROUND_SELECTED);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the cycle number that the threshold should start.
        /// </summary>
        public int BackgroundThresholdStartCycle
        {
            get
            {
                return m_backgroundThresholdStartCycle;
            }

            set
            {
                if (m_backgroundThresholdStartCycle == value)
                {
                    return;
                }

                m_backgroundThresholdStartCycle = value;
                RaisePropertyChanged(BACKGROUND_THRESHOLD_START_CYCLE);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the cycle number that the threshold should end.
        /// </summary>
        public int BackgroundThresholdEndCycle
        {
            get
            {
                return m_backgroundThresholdEndCycle;
            }

            set
            {
                if (m_backgroundThresholdEndCycle == value)
                {
                    return;
                }

                m_backgroundThresholdEndCycle = value;
                RaisePropertyChanged(BACKGROUND_THRESHOLD_END_CYCLE);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the sigma multiplier that is used in background thresholding.
        /// </summary>
        public double SigmaMultiplier
        {
            get
            {
                return m_sigmaMultiplier;
            }

            set
            {
                if (m_sigmaMultiplier == value)
                {
                    return;
                }

                m_sigmaMultiplier = value;
                RaisePropertyChanged(SIGMA_MULTIPLIER);
            }
        }

        /// <summary>
        /// Gets or sets the confidence level to be used for CI calculations.
        /// The value should be one of the followings: 80, 85, 90, 95 and 99.
        /// If this value is changed then event will be raised.
        /// </summary>
        public int ConfidenceLevel
        {
            get
            {
                return m_confidenceLevel;
            }

            set
            {
                if (m_confidenceLevel == value)
                {
                    return;
                }

                m_confidenceLevel = value;
                RaisePropertyChanged(CONFIDENCE_LEVEL);
            }
        }

        public double StandardCurveConfidenceLevel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating the StandardCurveChecked in RQStandardCurveControl page.
        /// </summary>
        public bool IsStandardCurveConfidenceLevelEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets dye efficiencies.
        /// If this value is changed then event will be raised.
        /// </summary>
        public DyeEfficiencies DyeEfficiencies
        {
            get
            {
                return m_efficiencies;
            }

            set
            {
                if (m_efficiencies == value)
                {
                    return;
                }

                m_efficiencies = value;
                RaisePropertyChanged(DYE_EFFICIENCIES);
            }
        }

        /// <summary>
        /// Gets or sets the mode of RQ analysis.
        /// It's PCR std mode which compare to ref target gene expression, vs std mode which compare to ref sample gene expression.
        /// </summary>
        public RQAnalysisMode RQAnalysisMode
        {
            get
            {
                return m_RQAnalysisMode;
            }

            set
            {
                if (m_RQAnalysisMode == value)
                {
                    return;
                }

                m_RQAnalysisMode = value;
                RaisePropertyChanged(RQ_ANALYSIS_MODE);
            }
        }

        /// <summary>
        /// Determine whether to calculate the new StandardCurve
        /// </summary>
        public bool IsStandardCurveSynchronizeToCQResult
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the baseline correction data.
        /// </summary>
        public Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> BaselineCorrectionData
        {
            get
            {
                return m_baselineCorrectionData;
            }

            set
            {
                if (m_baselineCorrectionData == value)
                {
                    return;
                }

                m_baselineCorrectionData = value;
                RaisePropertyChanged(BASELINE_CORRECTION_DATA);
            }
        }

        /// <summary>
        /// Gets or sets the allele discrimination analysis settings
        /// </summary>
        public AlleleDiscriminationAnalysis AlleleDiscriminationAnalysisSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether baseline correction data changed.
        /// </summary>
        public bool IsBaselineCorrectionDataChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the well type for the well being analyzed
        /// </summary>
        public string WellType { get; set; }

        /// <summary>
        /// Gets or sets the replicate well Id
        /// </summary>
        public string ReplicateWellID { get; set; }

        /// <summary>
        /// Gets or sets the target designation
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the HRM manual call data
        /// </summary>
        public HRMManualCallData HRMManualCallData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the crosstalk correction data
        /// </summary>
        public CrosstalkCorrectionData CrosstalkCorrectionData
        {
            get;
            set;
        }

        #endregion

        #region Events

        /// <summary>
        /// Event is raised when threshold analysis setting changed.
        /// </summary>
        public event EventHandler ThresholdAnalysisSettingChanged;

        /// <summary>
        /// Event is raised when segment changed.
        /// </summary>
        public event EventHandler SegmentChanged;

        /// <summary>
        /// Event is raised when melt segment changed.
        /// </summary>
        public event EventHandler MeltSegmentChanged;

        /// <summary>
        /// Event is raised when smoothing usage changed.
        /// </summary>
        public event EventHandler SmoothingUsageChanged;

        /// <summary>
        /// Event is raised when confidence level property changed.
        /// </summary>
        public event EventHandler ConfidenceLevelChanged;

        /// <summary>
        /// Event is raised when use of replicate changed.
        /// </summary>
        public event EventHandler ReplicateUsageChanged;

        /// <summary>
        /// Event is raised when allele association changed.
        /// </summary>
        public event EventHandler AlleleAssociationChanged;

        /// <summary>
        /// Event is raised when adaptive baseline correction cycle changed.
        /// </summary>
        public event EventHandler AdaptiveBaselineCorrectionCycleChanged;

        #endregion

        #region Protected Method
        /// <summary>
        /// All raising setters go through here, so each one also sets the undo/redo IsChanged flag.
        /// </summary>
        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            UpdateUndoRedoIsChangeFlag();
        }
        /// <summary>
        /// This is responsible for raising the ThresholdAnalysisSettingChanged event.
        /// </summary>
        protected void OnThresholdAnalysisSettingChanged()
        {
            if (ThresholdAnalysisSettingChanged != null)
            {
                ThresholdAnalysisSettingChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// This is responsible for raising the SmoothingUsageChanged event.
        /// </summary>
        protected void OnSmoothingUsageChanged()
        {
            if (SmoothingUsageChanged != null)
            {
                SmoothingUsageChanged(this, new EventArgs());
                // The flag is set only when a handler is attached. The setter has already set it
                // through RaisePropertyChanged.
                UpdateUndoRedoIsChangeFlag();
            }
        }

        /// <summary>
        /// This is responsible for raising the ConfidenceLevelChanged event.
        /// </summary>
        protected void OnConfidenceLevelChanged()
        {
            if (ConfidenceLevelChanged != null)
            {
                ConfidenceLevelChanged(this, new EventArgs());
                UpdateUndoRedoIsChangeFlag();
            }
        }

        /// <summary>
        /// This is responsible for raising the ReplicateUsageChanged event.
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected void OnReplicateUsageChanged(EventArgs e = null)
        {
            // This runs before the handler check, so it follows UseReplicates even with no
            // subscribers. Its setter raises no notification.
            ReplicatesCollectivelyToIndividually = !UseReplicates;
            if (ReplicateUsageChanged != null)
            {
                if (e == null)
                {
                    ReplicateUsageChanged(this, new EventArgs());
                }
                else
                {
                    ReplicateUsageChanged(this, e);
                }
                UpdateUndoRedoIsChangeFlag();
            }
        }

        /// <summary>
        /// This is responsible for raising the AlleleAssociationChanged event.
        /// </summary>
        protected void OnAlleleAssociationChanged()
        {
            if (AlleleAssociationChanged != null)
            {
                AlleleAssociationChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// This is responsible for raising the AdaptiveBaselineCorrectionCycleChanged event.
        /// </summary>
        protected void OnAdaptiveBaselineCorrectionCycleChanged()
        {
            if (AdaptiveBaselineCorrectionCycleChanged != null)
            {
                AdaptiveBaselineCorrectionCycleChanged(this, new EventArgs());
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Analysis Criteria a deep cloned copy of itself.
        /// </summary>
        /// <returns>Object - cloned.</returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public AnalysisCriteria Clone()
        {
            var clone = new AnalysisCriteria();
            // Clone first gives the copy a fresh plate of the same size and its own efficiencies.
            // CopyFrom can then copy values element by element into separate objects instead of
            // sharing references.
            clone.UpdateBaselineCorrectionData(GenerateCloneBaselineCorrectionData());
            clone.UpdateDyeEfficiencies(m_efficiencies.Clone());
            clone.CopyFrom(this, updateIsChangedFlag: false);

            return clone;
        }

        /// <summary>
        /// Updates the baseline correction data.
        /// </summary>
        /// <param name="newBaselineCorrectionData">New base line correction data.</param>
        public void UpdateBaselineCorrectionData(Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> newBaselineCorrectionData)
        {
            m_baselineCorrectionData = newBaselineCorrectionData;
        }

        /// <summary>
        /// Gets or sets Update the Dye efficiencies.
        /// </summary>
        public void UpdateDyeEfficiencies(DyeEfficiencies newDyeEfficiencies)
        {
            m_efficiencies = newDyeEfficiencies;
        }

        /// <summary>
        /// This is how the analysis criteria copied from another analysis criteria. 
        /// This only copies the data with deep copy.
        /// </summary>
        /// <param name="sourceData">Source data.</param>
        public void CopyFrom(IAnalysisCriteria sourceData)
        {
            CopyFrom(sourceData, updateIsChangedFlag: true);
        }

        /// <summary>
        /// This is how the analysis criteria copied from another analysis criteria. 
        /// This only copies the data with deep copy.
        /// </summary>
        /// <param name="sourceData">Source data.</param>
        /// <param name="updateIsChangedFlag">Update IsChanged flag.</param>
        public void CopyFrom(IAnalysisCriteria sourceData, bool updateIsChangedFlag)
        {
            if (sourceData == null)
            {
                return;
            }

            var isThresholdAnalysisSettingChanged = false;
            var isConfidenceLevelChanged = false;

            // Change detection must run before the fields are overwritten below. Afterwards the
            // old and new values are equal and no event would fire.
            if ((m_backgroundThresholdEndCycle != sourceData.BackgroundThresholdEndCycle) ||
                (m_backgroundThresholdStartCycle != sourceData.BackgroundThresholdStartCycle) ||
                (m_sigmaMultiplier != sourceData.SigmaMultiplier))
            {
                isThresholdAnalysisSettingChanged = true;
            }

            if (m_confidenceLevel != sourceData.ConfidenceLevel)
            {
                isConfidenceLevelChanged = true;
            }

            AmpSegmentNumber = sourceData.AmpSegmentNumber;
            AmpSegmentElementNumber = sourceData.AmpSegmentElementNumber;
            AmpSegmentElementType = sourceData.AmpSegmentElementType;

            MeltSegmentNumber = sourceData.MeltSegmentNumber;
            MeltSegmentElementNumber = sourceData.MeltSegmentElementNumber;
            MeltSegmentElementType = sourceData.MeltSegmentElementType;

            m_backgroundThresholdEndCycle = sourceData.BackgroundThresholdEndCycle;
            m_backgroundThresholdStartCycle = sourceData.BackgroundThresholdStartCycle;
            m_sigmaMultiplier = sourceData.SigmaMultiplier;

            m_useReplicates = sourceData.UseReplicates;
            m_useSmoothing = sourceData.UseSmoothing;

            m_confidenceLevel = sourceData.ConfidenceLevel;

            // The reference is shared with the source instance, not deep-copied, unlike baseline
            // data and dye efficiencies.
            AlleleDiscriminationAnalysisSettings = sourceData.AlleleDiscriminationAnalysisSettings;

            if (m_baselineCorrectionData == null)
            {
                m_baselineCorrectionData = GenerateDefaultBaselineCorrectionData();
            }

            // A null source leaves this instance with null baseline data, which later callers such
            // as WriteXml must then tolerate.
            if (sourceData.BaselineCorrectionData == null)
            {
                m_baselineCorrectionData = null;
            }
            else
            {
                ////for nth optical
                for (int ii = 0; ii < this.m_baselineCorrectionData.ElementCount; ++ii)
                {
                    for (int jj = 0; jj < this.m_baselineCorrectionData[ii].OpticalPathCount; ++jj)
                    {
                        this.BaselineCorrectionData[ii][jj].CopyFrom(sourceData.BaselineCorrectionData[ii][jj]);
                    }
                }
            }

            if (m_efficiencies == null)
            {
                m_efficiencies = new DyeEfficiencies();
            }

            if (sourceData.DyeEfficiencies == null)
            {
                m_efficiencies = null;
            }
            else
            {
                // Each dye key from the source must already exist in m_efficiencies. Keys only
                // here keep their values, and no entry is added for a source key.
                foreach (var dye in sourceData.DyeEfficiencies.Keys)
                {
                    m_efficiencies[dye].CopyFrom(sourceData.DyeEfficiencies[dye]);
                }
            }

            if (isThresholdAnalysisSettingChanged)
            {
                OnThresholdAnalysisSettingChanged();
            }

            // This flag is set from outside. It is consumed here and always cleared, so the event
            // fires at most once per pending change.
            if (IsBaselineCorrectionDataChanged)
            {
                OnAdaptiveBaselineCorrectionCycleChanged();
            }

            if (isConfidenceLevelChanged)
            {
                OnConfidenceLevelChanged();
            }

            IsBaselineCorrectionDataChanged = false;
        }

        /// <summary>
        /// Use this to regenerate baseline correction data.
        /// </summary>
        /// <param name="width">Width of the new plate.</param>
        /// <param name="height">Height of the new plate.</param>
        /// <param name="startBoundaryWidthIndex">Start width index this requires bigger or smaller plate.</param>
        /// <param name="startBoundaryHeightIndex">Start height index this requires bigger or smaller plate.</param>
        /// <param name="boundaryWidth">Width of the old plate.</param>
        /// <param name="boundaryHeight">Height of the old plate.</param>
        public void RegenerateBaselineCorrectionData(int width, int height, int startBoundaryWidthIndex, int startBoundaryHeightIndex, int boundaryWidth, int boundaryHeight)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentOutOfRangeException("Width or height must greater than 0.");
            }

            // This assumes BaselineCorrectionData is not null, which it can be after CopyFrom from
            // a source with null data, or after Dispose.
            int widthOfOldPlate = this.BaselineCorrectionData.Width;
            int heightOfOldPlate = this.BaselineCorrectionData.Height;

            // Only the dimensions are compared. A call with the same size but a different boundary
            // rectangle changes nothing.
            if (widthOfOldPlate == width && heightOfOldPlate == height)
            {
                return;
            }

            var newData = new Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>>();
            newData.InitializeDefault(DefaultGenerateAction);
            newData.SetWidth(width);
            newData.SetHeight(height);
            int oldSize = widthOfOldPlate * heightOfOldPlate;
            int newSize = width * height;
            int tempColumnIndex = -1, tempRowIndex = -1;
            int index = 0;
            var rect = Plate<object>.GetNewSelectedPlateBoundary(startBoundaryWidthIndex, startBoundaryHeightIndex, boundaryWidth, boundaryHeight);
            // When shrinking, only wells inside the selected boundary rectangle of the old plate
            // are kept. They are packed in row-major order into the new plate from index 0.
            // Example: a 12x8 plate cut to a 6x4 block copies those 24 wells to indexes 0 to 23.
            if (newSize < oldSize)
            {
                for (int ii = 0; ii < this.BaselineCorrectionData.ElementCount; ii++)
                {
                    tempColumnIndex = ElementGrid<object>.GetColumnIndex(ii, widthOfOldPlate);
                    tempRowIndex = ElementGrid<object>.GetRowIndex(ii, widthOfOldPlate);
                    if (tempColumnIndex >= rect.StartColumnBoundIndex && tempColumnIndex <= rect.EndColumnBoundIndex &&
                        tempRowIndex >= rect.StartRowBoundIndex && tempRowIndex <= rect.EndRowBoundIndex)
                    {
                        for (int jj = 0; jj < this.BaselineCorrectionData[ii].OpticalPathCount; ++jj)
                        {
                            newData[index][jj].CopyFrom(this.BaselineCorrectionData[ii][jj]);
                        }

                        index++;
                    }
                }
            }
            else
            {
                //Bigger or not change size
                tempColumnIndex = 0;
                tempRowIndex = 0;
                // When growing, wells are laid out by walking the rectangle column by column,
                // wrapping at EndColumnBoundIndex. The index is computed with the new width, so
                // row r, column c lands at r * width + c. The walk starts at column 0 and row 0
                // rather than at the rectangle's start.
                for (int ii = 0; ii < oldSize; ii++)
                {
                    index = tempRowIndex * width + tempColumnIndex;
                    // The comparison lets ii equal ElementCount. It relies on the loop bound
                    // oldSize equalling ElementCount, so the indexer is never reached at that
                    // value.
                    if (ii <= this.BaselineCorrectionData.ElementCount)
                    {
                        for (int jj = 0; jj < this.BaselineCorrectionData[ii].OpticalPathCount; ++jj)
                        {
                            newData[index][jj].CopyFrom(this.BaselineCorrectionData[ii][jj]);
                        }
                    }

                    if (tempColumnIndex == rect.EndColumnBoundIndex)
                    {
                        tempColumnIndex = rect.StartColumnBoundIndex;
                        // The row stops advancing at EndRowBoundIndex. Further old wells then
                        // overwrite positions in that last row.
                        if (tempRowIndex != rect.EndRowBoundIndex)
                        {
                            tempRowIndex++;
                        }
                    }
                    else
                    {
                        tempColumnIndex++;
                    }
                }
            }

            this.BaselineCorrectionData = newData;
        }

        /// <summary>
        /// Use this to generate default baseline correction data.
        /// </summary>
        /// <returns>Return a default baseline correction data.</returns>
        private Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> GenerateDefaultBaselineCorrectionData()
        {
            var defaultData = new Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>>();
            int width = Plate<object>.DefaultPlateWidth,
                height = Plate<object>.DefaultPlateHeight;
            // A nonzero loaded plate size takes precedence over the default size. Both dimensions
            // must be set for it to be used.
            if (Plate<object>.LoadPlateHeight != 0 && Plate<object>.LoadPlateWidth != 0)
            {
                width = Plate<object>.LoadPlateWidth;
                height = Plate<object>.LoadPlateHeight;
            }
            defaultData.InitializeDefault(DefaultGenerateAction);
            defaultData.SetWidth(width);
            defaultData.SetHeight(height);
            return defaultData;
        }

         /// <summary>
        /// Generates the clone of BaslineCorrectionData
        /// </summary>
        /// <returns>Plate BaselineCorrectionData cloned.</returns>
        private Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> GenerateCloneBaselineCorrectionData()
        {
            // Only the shape is cloned here. Every element is a fresh default, and values are
            // filled in afterwards by CopyFrom.
            var cloneData = new Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>>();
            int width = this.BaselineCorrectionData.Width,
                height = this.BaselineCorrectionData.Height;

            cloneData.InitializeDefault(DefaultGenerateAction);
            cloneData.SetWidth(width);
            cloneData.SetHeight(height);

            return cloneData;
        }

        /// <summary>
        /// Updates the threshold analysis settings if these setting are changed including:
        /// * UseThreshold
        /// * ThresholdStartCycle
        /// * ThresholdEndCycle
        /// * SigmaMultiplier
        /// </summary>
        /// <remarks>
        /// Only when pressing on run button in the uoper left corner, the latest background threshold setting
        /// will be updated widely. At this point, this method will be called. The update is done for 
        /// background analysis and particularly healthcare compliance study. It requires that the
        /// background threshold changes can be registered at the right time. So please make sure this
        /// method is called when the music stops!
        /// </remarks>
        public void UpdateThresholdAnalysisSettings()
        {
            OnThresholdAnalysisSettingChanged();
        }

        /// <summary>
        /// Gets the segment element index of the measuring step.
        /// </summary>
        /// <param name="segmentNumber">The amplification segment number.</param>
        /// <param name="segmentElementNumber">The amplification segment element number.</param>
        /// <param name="segmentElementType">The amplification segment element type, it should be measuring.</param>
        public void SetSegmentData(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType)
        {
            // An identical segment raises no event. The private setters do not touch the undo/redo
            // flag.
            if ((segmentNumber == AmpSegmentNumber) && (segmentElementNumber == AmpSegmentElementNumber) && (segmentElementType == AmpSegmentElementType))
            {
                return;
            }

            AmpSegmentNumber = segmentNumber;
            AmpSegmentElementNumber = segmentElementNumber;
            AmpSegmentElementType = segmentElementType;
            if (SegmentChanged != null)
            {
                SegmentChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets the segment element index of the measuring step.
        /// </summary>
        /// <param name="segmentNumber">The amplification segment number.</param>
        /// <param name="segmentElementNumber">The amplification segment element number.</param>
        /// <param name="segmentElementType">The amplification segment element type, it should be measuring.</param>
        public void SetMeltSegmentData(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType)
        {
            // When melt analysis is ignored, the numbers are forced to -1, the same as the
            // constructor's unset state. The element type is still taken from the argument.
            if (IsIgnoreMeltAnalysis)
            {
                segmentNumber = -1;
                segmentElementNumber = -1;
            }
            // An unchanged triple raises no event, so repeated calls with the same segment are
            // cheap and silent.
            if ((segmentNumber == MeltSegmentNumber) && (segmentElementNumber == MeltSegmentElementNumber) && (segmentElementType == MeltSegmentElementType))
            {
                return;
            }

            MeltSegmentNumber = segmentNumber;
            MeltSegmentElementNumber = segmentElementNumber;
            MeltSegmentElementType = segmentElementType;
            if (MeltSegmentChanged != null)
            {
                MeltSegmentChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets the application data with the specified key.
        /// </summary>
        /// <param name="key">Key of value to retrieve.</param>
        /// <returns>The application data with the specified key.</returns>
        public object GetApplicationData(string key)
        {
            if (r_applicationData.ContainsKey(key))
            {
                return r_applicationData[key];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the application data with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="appData">The application data.</param>
        public void SetApplicationData(string key, object appData)
        {
            if (r_applicationData.ContainsKey(key))
            {
                // An existing key is overwritten rather than duplicated.
                r_applicationData[key] = appData;
            }
            else
            {
                r_applicationData.Add(key, appData);
            }
        }

        /// <summary>
        /// Rewrites only the second comma-separated part of an assembly-qualified type name, which
        /// is the assembly name. Example: "Ns.T, Agilent.Prius.Foo, Version=..." keeps "Ns.T," and
        /// becomes "Ns.T, Foo, Version=...". A name containing "Agilent.Prius.UI" gets "Mx5000 Pro"
        /// in its place instead. The input must contain at least one comma, or reading result[1]
        /// throws.
        /// </summary>
        private string GetModifiedAssInfo(string type)
        {
            string[] stringToSeparators = new string[] { "," };
            string[] result;
            result = type.Split(stringToSeparators, StringSplitOptions.None);
            string assy;
            assy = result[1];
            // IndexOf finds the first place the assembly text occurs. That place is the comma
            // before it, since result[1] starts right after that comma. So index + 1 is the first
            // character of the assembly part, its leading space included.
            var index = type.IndexOf(assy);//divide string

            if (assy.Contains("Agilent.Prius.UI"))
            {
                assy = assy.Replace("Agilent.Prius.UI", "Mx5000 Pro");
            }
            else if (assy.Contains("Agilent.Prius."))
            {
                assy = assy.Replace("Agilent.Prius.", "");
            }

            // This removes result[1].Length - 1 characters starting just past the comma, so one
            // character of the old assembly text survives after the inserted name. The removal
            // measures the original segment and not the replaced one, so it must keep using
            // result[1] even when assy has been shortened.
            type = type.Remove(index + 1, result[1].Length - 1);
            type = type.Insert(index + 1, assy);
            return type;
        }

        /// <summary>
        /// Every raised property change marks the experiment's AnalysisSettings undo/redo state as
        /// changed. ExperimentKey falls back to the selected experiment when empty. The service is
        /// resolved lazily on first use and cached.
        /// </summary>
        private void UpdateUndoRedoIsChangeFlag()
        {
            if (m_experimentService == null)
            {
                m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            if (m_experimentService != null)
            {
                var experimentKey = string.IsNullOrEmpty(ExperimentKey) ? m_experimentService.SelectedExperimentKey : ExperimentKey;
                var redoService = m_experimentService.GetUndoRedoManager(experimentKey, "AnalysisSettings");
                {
                    redoService.IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // Reset disposes the old plate and then builds a new default one through Initialize.
            // Unlike the constructor, it leaves CrosstalkCorrectionData as it is.
            if (m_baselineCorrectionData != null)
            {
                m_baselineCorrectionData.Dispose();
            }

            if (m_efficiencies != null)
            {
                m_efficiencies.Clear();
                m_efficiencies = null;
            }

            AlleleDiscriminationAnalysisSettings = null;
            HRMManualCallData = null;
            Initialize();
        }

        /// <summary>
        /// These must match the constructor defaults. Example: background cycles 5 to 9, sigma 10,
        /// confidence 99.
        /// </summary>
        private void Initialize()
        {
            m_backgroundThresholdStartCycle = 5;
            m_backgroundThresholdEndCycle = 9;
            m_sigmaMultiplier = 10;
            m_useSmoothing = true;

            m_isThresholdFluorescenceBackgroundSelected = true;

            m_useReplicates = true;
            m_baselineCorrectionData = GenerateDefaultBaselineCorrectionData();

            m_RQAnalysisMode = RQAnalysisMode.DeltaCt;

            // DyeEfficiencies will be set after AnalysisCriteria is copied.
            m_efficiencies = new DyeEfficiencies();
            m_confidenceLevel = 99;

            AlleleDiscriminationAnalysisSettings = new AlleleDiscriminationAnalysis();
            HRMManualCallData = new HRMManualCallData();
            m_RQAnalysisMode = Agilent.AriaMx.Model.Analysis.RQAnalysisMode.DeltaCt;
            IsStandardCurveSynchronizeToCQResult = false;
            StandardCurveConfidenceLevel = DEFAULT_CONFIDENCE_LEVEL;
            IsStandardCurveConfidenceLevelEnabled = false;
            IsIgnoreMeltAnalysis = false;
        }

        private bool IsAnalysisCriteriaEndElement(XmlReader reader)
        {
            // This consumes the end tag when it matches.
            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.LocalName == ANALYSIS_CRITERIA))
            {
                reader.Read();
                return true;
            }
            return false;
        }
        #endregion

        public void CheckFilterSetInPlateSetup(IPlateProtocolModel model, bool hasData = false)
        {
            // m_hasData only ever switches on. A later call with false does not clear it.
            if (hasData)
            {
                m_hasData = hasData;
            }
            
            List<string> filterSets = model.GetSelectedFilterSet();
            
            // Ratios already stored for a filter-set pair are kept. Pairs not stored take the
            // configured Percentage. Pairs whose filter set is no longer selected are dropped.
            Dictionary<string, Dictionary<string, double>> oldCrosstalkCorrectionData 
                = CrosstalkCorrectionData.CrosstalkCorrectionInfoDictionary;

            List<FilterSetInfo> allCrossTalkCorrectionData = DyeConfiguration.AriaMxDyeConfiguration.Filtersets.ToList();
            Dictionary<string, Dictionary<string, double>> newCrosstalkCorrectionData = new Dictionary<string, Dictionary<string, double>>();
            for (int i = 0; i < allCrossTalkCorrectionData.Count; i++)
            {
                if (filterSets.Contains(allCrossTalkCorrectionData[i].DisplayFilterName))
                {
                    Dictionary<string, double> filterSet = new Dictionary<string, double>();
                    for (int j = 0; j < allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList.Count; j++)
                    {
                        if (filterSets.Contains(allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].FiltersetName))
                        {
                            if (oldCrosstalkCorrectionData.ContainsKey(allCrossTalkCorrectionData[i].DisplayFilterName)
                                && oldCrosstalkCorrectionData[allCrossTalkCorrectionData[i].DisplayFilterName].ContainsKey(
                                    allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].FiltersetName))
                            {
                                filterSet.Add(allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].FiltersetName,
                                    oldCrosstalkCorrectionData[allCrossTalkCorrectionData[i].DisplayFilterName][
                                        allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].FiltersetName]);
                            }
                            else
                            {
                                if (m_hasData)
                                {
                                    filterSet.Add(allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].FiltersetName,
                                        allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].Percentage);
                                }
                                else
                                {
                                    filterSet.Add(allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].FiltersetName,
                                        allCrossTalkCorrectionData[i].CrosstalkCorrectionInfoList[j].Percentage);
                                }
                                
                            }
                        }
                    }

                    // A selected filter set with no selected partners is left out entirely instead
                    // of being stored empty.
                    if (filterSet.Count > 0)
                    {
                        newCrosstalkCorrectionData.Add(allCrossTalkCorrectionData[i].DisplayFilterName, filterSet);
                    }
                }
            }

            CrosstalkCorrectionData.CrosstalkCorrectionInfoDictionary = newCrosstalkCorrectionData;



        }

        public void SetUseReplicatesWithoutComputeAnalysisResult(bool flag)
        {
            if (flag != m_useReplicates)
            {
                m_useReplicates = flag;
                RaisePropertyChanged(USE_REPLICATES);
                // This passes IgnoreComputeAnalysisResultEventArgs so handlers can tell this
                // change from a normal UseReplicates change.
                OnReplicateUsageChanged(new IgnoreComputeAnalysisResultEventArgs());
            }
        }
        #region Dispose
        /// <summary>
        /// The standard dispose method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        ///  The dispose work is really done by this function.
        /// </summary>
        /// <param name="disposing">if this call if from a destructor, this is false. Otherwise, this is true.</param>
        protected virtual void Dispose(bool disposing)
        {
            // After disposing, the baseline data and efficiencies are null. WriteXml, Clone and
            // RegenerateBaselineCorrectionData would then fail on this instance.
            if (disposing)
            {
                // Dispose the managed objects.
                if (m_baselineCorrectionData != null)
                {
                    m_baselineCorrectionData.Dispose();
                    m_baselineCorrectionData = null;
                }

                if (m_efficiencies != null)
                {
                    m_efficiencies.Clear();
                    m_efficiencies = null;
                }

                AlleleDiscriminationAnalysisSettings = null;
                HRMManualCallData = null;
            }

        }
        #endregion

        #region IXmlSerializable
        /// <summary>
        /// Gets an XmlSchema for use of serialization.
        /// </summary>
        /// <returns>A null xml schema.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads xml element with current reader.
        /// </summary>
        /// <param name="reader">Xml reader.</param>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Reading through a subtree limits parsing to this AnalysisCriteria element and
                // leaves the caller's reader just after it once sr is closed.
                XmlReader sr = reader.ReadSubtree();
                while (sr.Read())
                {
                    if (sr.MoveToContent() == XmlNodeType.Element)
                    {
                        switch (sr.LocalName)
                        {
                            case ANALYSIS_CRITERIA:
                                // Already read
                                break;
                            case AMP_SEGMENT_NUMBER:
                                // These setters are the private auto-properties. Reading raises no
                                // SegmentChanged event and does not mark the experiment changed.
                                AmpSegmentNumber = Convert.ToInt32(sr[VALUE]);
                                break;
                            case AMP_SEGMENT_ELEMENT_NUMBER:
                                AmpSegmentElementNumber = Convert.ToInt32(sr[VALUE]);
                                break;
                            case AMP_SEGMENT_ELEMENT_TYPE:
                                AmpSegmentElementType = (SegmentElement)Enum.Parse(
                                        typeof(SegmentElement),
                                        sr[VALUE]);
                                break;

                            case MELT_SEGMENT_NUMBER:
                                MeltSegmentNumber = Convert.ToInt32(sr[VALUE]);
                                break;
                            case MELT_SEGMENT_ELEMENT_NUMBER:
                                MeltSegmentElementNumber = Convert.ToInt32(sr[VALUE]);
                                break;
                            case MELT_SEGMENT_ELEMENT_TYPE:
                                MeltSegmentElementType = (SegmentElement)Enum.Parse(
                                        typeof(SegmentElement),
                                        sr[VALUE]);
                                break;

                            case USE_REPLICATES:
                                // Loading writes the backing fields directly, so no
                                // property-changed or usage events fire and the undo/redo flag
                                // stays untouched.
                                m_useReplicates = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case SHOW_CQ:
                                m_showCq = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case USE_SMOOTHING:
                                m_useSmoothing = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case MORE_LESS_SETTING:
                                m_moreLessSetting = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case IS_THRESHOLD_FLUORESCENCE_BACKGROUND_SELECTED:
                                m_isThresholdFluorescenceBackgroundSelected = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case BACKGROUND_THRESHOLD_START_CYCLE:
                                m_backgroundThresholdStartCycle = Convert.ToInt32(
                                    sr[VALUE],
                                    CultureInfo.InvariantCulture);
                                break;
                            case BACKGROUND_THRESHOLD_END_CYCLE:
                                m_backgroundThresholdEndCycle = Convert.ToInt32(
                                    sr[VALUE],
                                    CultureInfo.InvariantCulture);
                                break;
                            case SIGMA_MULTIPLIER:
                                m_sigmaMultiplier = Convert.ToDouble(
                                    sr[VALUE],
                                    CultureInfo.InvariantCulture);
                                break;
                            case CONFIDENCE_LEVEL:
                                m_confidenceLevel = Convert.ToInt32(
                                    sr[VALUE],
                                    CultureInfo.InvariantCulture);
                                break;
                            case STANDARD_CURVE_CONFIDENCE_LEVEL:
                                StandardCurveConfidenceLevel = Convert.ToDouble(
                                    sr[VALUE],
                                        CultureInfo.InvariantCulture);
                                break;
                            case IS_STANDARD_CURVE_CONFIDENCE_LEVEL_ENABLED:
                                IsStandardCurveConfidenceLevelEnabled = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case RQ_ANALYSIS_MODE:
                                // This is the only value in ReadXml assigned through a raising
                                // setter. A value different from the current mode raises
                                // RQAnalysisMode change notification and sets the undo/redo
                                // IsChanged flag while loading.
                                RQAnalysisMode = (RQAnalysisMode)Enum.Parse(typeof(RQAnalysisMode), sr[VALUE]);
                                break;
                            case IS_STANDARD_CURVE_SYNCHRONIZE_TO_CQ_RESULT:
                                IsStandardCurveSynchronizeToCQResult = Convert.ToBoolean(sr[VALUE]);
                                break;
                            case WELL_TYPE:
                                WellType = sr[VALUE];
                                break;
                            case REPLICATE_WELL_ID:
                                ReplicateWellID = sr[VALUE];
                                break;
                            case TARGET:
                                Target = sr[VALUE];
                                break;
                            case DYE_EFFICIENCIES:
                                // This tests the outer reader and not sr. Because sr is a subtree
                                // of it, the outer reader's position follows sr, so this is its
                                // view of the current DyeEfficiencies element.
                                if (!reader.IsEmptyElement)
                                {
                                    m_efficiencies.ReadXml(sr);
                                }
                                break;
                            case BASELINE_CORRECTION_DATA:
                                if (sr.ReadToDescendant("OpticalPathList"))
                                {
                                    // Plate elements are read in document order, one
                                    // OpticalPathList per well. If the file holds fewer lists than
                                    // the plate has elements, the later wells keep their defaults.
                                    // Any extra lists beyond ElementCount are left unread by this
                                    // loop.
                                    for (int ii = 0; ii < this.m_baselineCorrectionData.ElementCount; ii++)
                                    {
                                        var bcd = m_baselineCorrectionData[ii];          
                                        // A subtree reader confines the optical path loop to one
                                        // OpticalPathList. Closing it moves sr to the end of that
                                        // list, so ReadToNextSibling can then step to the next
                                        // well.
                                        var subReader = sr.ReadSubtree();
                                        subReader.Read();
                                        if (subReader.ReadToDescendant(OPTICAL_PATH))
                                        {
                                            for (int jj = 0; jj < bcd.ElementCount; jj++)
                                            {
                                                if (subReader.MoveToContent() == XmlNodeType.Element)
                                                {
                                                    switch (subReader.LocalName)
                                                    {
                                                        case OPTICAL_PATH:
                                                            bcd[jj].AdaptiveEndCycle = Convert.ToInt32(subReader["AdaptiveEndCycle"], CultureInfo.InvariantCulture);
                                                            bcd[jj].AdaptiveStartCycle = Convert.ToInt32(subReader["AdaptiveStartCycle"], CultureInfo.InvariantCulture);
                                                            bcd[jj].EndCycle = Convert.ToInt32(subReader["EndCycle"], CultureInfo.InvariantCulture);
                                                            bcd[jj].StartCycle = Convert.ToInt32(subReader["StartCycle"], CultureInfo.InvariantCulture);
                                                            break;
                                                        default:
                                                            //Already reader the node. change the loop index
                                                            jj--;
                                                            ReadXmlError.LogUnexpectedNode(ANALYSIS_CRITERIA_CS, subReader.Name);
                                                            break;
                                                    }
                                                }

                                                // The loop stops early when the list has fewer
                                                // OpticalPath entries than the six slots. The
                                                // remaining slots keep the values they had before
                                                // reading.
                                                if (!subReader.ReadToNextSibling(OPTICAL_PATH))
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        subReader.Close();
                                        if (!sr.ReadToNextSibling("OpticalPathList"))
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;

                            case ALLELE_DISCRIMINATION_ANALYSIS:
                                AlleleDiscriminationAnalysisSettings = new AlleleDiscriminationAnalysis();
                                AlleleDiscriminationAnalysisSettings.ReadXml(sr);
                                break;
                            case HRM_MANUAL_CALL_DATA:
                                HRMManualCallData = new HRMManualCallData();
                                HRMManualCallData.ReadXml(sr);
                                break;
                            case CROSSTALK_CORRECTION:
                                //In new version, cross talk correction data contains retio info.
                                //So it is necessary to clean it before reading.
                                if (!reader.IsEmptyElement)
                                {
                                    CrosstalkCorrectionData.CleanCorrectionData();
                                }
                                CrosstalkCorrectionData.ReadXml(sr);
                                break;

                            case APPLICATION_DATA:
                                // Count bounds how many AppData entries are read, so it must equal
                                // the number written. WriteXml counts every IXmlSerializable value
                                // but writes only the AmpPlots entry. The loop therefore also
                                // stops when no further AppData sibling exists.
                                int count = Convert.ToInt32(sr[COUNT]);
                                if (!sr.IsEmptyElement && sr.ReadToDescendant(APP_DATA))
                                {
                                    for (int index = 0; index < count; ++index)
                                    {
                                        if (sr.MoveToContent() == XmlNodeType.Element)
                                        {
                                            switch (sr.LocalName)
                                            {
                                                case APP_DATA:
                                                    string key = sr[KEY];
                                                    string type = sr[TYPE_ASSEMBLY_QUALIFIED_NAME];

                                                    type = GetModifiedAssInfo(type);

                                                    Type temType = Type.GetType(type);//not used

                                                    // This moves past the AppData start tag so
                                                    // XmlDocument.Load consumes the serialized payload
                                                    // that follows it.
                                                    sr.Read();
                                                    XmlDocument xdoc = new XmlDocument();
                                                    xdoc.Load(sr);
                                                    // Only AmpPlots is kept, and it is stored as a raw
                                                    // XmlDocument rather than the original type. Add
                                                    // throws if the key is already present. That
                                                    // exception is caught by the outer handler, which
                                                    // logs it and stops the rest of the read.
                                                    if (key == AMP_PLOTS)
                                                    {
                                                        r_applicationData.Add(key, xdoc);
                                                    }
                                                    break;
                                                default:
                                                    // Stepping the index back stops a stray element from
                                                    // using up one of the Count entries.
                                                    index--;
                                                    ReadXmlError.LogUnexpectedNode(ANALYSIS_CRITERIA_CS, sr.Name);
                                                    break;
                                            }
                                        }
                                        if (!sr.ReadToNextSibling(APP_DATA))
                                        {
                                            break;
                                        }
                                    }
                                }
                                break;

                            default:
                                ReadXmlError.LogUnexpectedNode(ANALYSIS_CRITERIA_CS, sr.Name);
                                break;
                        }
                    }
                }

                sr.Close();
            }
            catch (Exception e)
            {
                // Any parse failure is logged and swallowed. Fields read before the fault keep
                // their new values, and the rest keep their previous ones.
                Logger.Log(e);
            }
        }

        /// <summary>
        /// Writes xml element with current writer.
        /// </summary>
        /// <param name="writer">Xml writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ANALYSIS_CRITERIA);

            writer.WriteStartElement(AMP_SEGMENT_NUMBER);
            writer.WriteAttributeString(VALUE, AmpSegmentNumber.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(AMP_SEGMENT_ELEMENT_NUMBER);
            writer.WriteAttributeString(VALUE, AmpSegmentElementNumber.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(AMP_SEGMENT_ELEMENT_TYPE);
            writer.WriteAttributeString(VALUE, AmpSegmentElementType.ToString());
            writer.WriteEndElement();


            writer.WriteStartElement(MELT_SEGMENT_NUMBER);
            writer.WriteAttributeString(VALUE, MeltSegmentNumber.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(MELT_SEGMENT_ELEMENT_NUMBER);
            writer.WriteAttributeString(VALUE, MeltSegmentElementNumber.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(MELT_SEGMENT_ELEMENT_TYPE);
            writer.WriteAttributeString(VALUE, MeltSegmentElementType.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(USE_REPLICATES);
            writer.WriteAttributeString(VALUE, m_useReplicates.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(SHOW_CQ);
            writer.WriteAttributeString(VALUE, m_showCq.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(USE_SMOOTHING);
            writer.WriteAttributeString(VALUE, m_useSmoothing.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(MORE_LESS_SETTING);
            writer.WriteAttributeString(VALUE, m_moreLessSetting.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(IS_THRESHOLD_FLUORESCENCE_BACKGROUND_SELECTED);
            writer.WriteAttributeString(VALUE, m_isThresholdFluorescenceBackgroundSelected.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(BACKGROUND_THRESHOLD_START_CYCLE);
            writer.WriteAttributeString(VALUE, m_backgroundThresholdStartCycle.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(BACKGROUND_THRESHOLD_END_CYCLE);
            writer.WriteAttributeString(VALUE, m_backgroundThresholdEndCycle.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(SIGMA_MULTIPLIER);
            writer.WriteAttributeString(VALUE, m_sigmaMultiplier.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(CONFIDENCE_LEVEL);
            writer.WriteAttributeString(VALUE, m_confidenceLevel.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(STANDARD_CURVE_CONFIDENCE_LEVEL);
            writer.WriteAttributeString(VALUE, StandardCurveConfidenceLevel.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(IS_STANDARD_CURVE_CONFIDENCE_LEVEL_ENABLED);
            writer.WriteAttributeString(VALUE, IsStandardCurveConfidenceLevelEnabled.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(RQ_ANALYSIS_MODE);
            writer.WriteAttributeString(VALUE, RQAnalysisMode.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(IS_STANDARD_CURVE_SYNCHRONIZE_TO_CQ_RESULT);
            writer.WriteAttributeString(VALUE, IsStandardCurveSynchronizeToCQResult.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(WELL_TYPE);
            // WriteAttributeString with a null value is written as an empty attribute. A null
            // WellType therefore reads back as an empty string, not null.
            writer.WriteAttributeString(VALUE, WellType);
            writer.WriteEndElement();

            writer.WriteStartElement(REPLICATE_WELL_ID);
            writer.WriteAttributeString(VALUE, ReplicateWellID);
            writer.WriteEndElement();

            writer.WriteStartElement(TARGET);
            writer.WriteAttributeString(VALUE, Target);
            writer.WriteEndElement();

            // Efficiencies are written with no guard. After Reset or Dispose m_efficiencies can be
            // null, and writing then throws.
            m_efficiencies.WriteXml(writer);

            writer.WriteStartElement(BASELINE_CORRECTION_DATA);
            // One OpticalPathList is written per plate element, in index order. ReadXml depends on
            // this order to place each list back on its well.
            for (int ii = 0; ii < m_baselineCorrectionData.ElementCount; ii++)
            {
                writer.WriteStartElement("OpticalPathList");
                var bcd = this.m_baselineCorrectionData[ii];
                for (int jj = 0; jj < bcd.ElementCount; jj++)
                {
                    writer.WriteStartElement(OPTICAL_PATH);
                    writer.WriteAttributeString("AdaptiveEndCycle", bcd[jj].AdaptiveEndCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("AdaptiveStartCycle", bcd[jj].AdaptiveStartCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("EndCycle", bcd[jj].EndCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("StartCycle", bcd[jj].StartCycle.ToString(CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            if (AlleleDiscriminationAnalysisSettings != null)
            {
                AlleleDiscriminationAnalysisSettings.WriteXml(writer);
            }

            if (HRMManualCallData != null)
            {
                HRMManualCallData.WriteXml(writer);
            }

            if (CrosstalkCorrectionData != null)
            {
                CrosstalkCorrectionData.WriteXml(writer);
            }

            writer.WriteStartElement(APPLICATION_DATA);

            // The first pass counts every IXmlSerializable entry for the Count attribute. The
            // second pass writes only AmpPlots, so Count can exceed the number of AppData children
            // written.
            int count = 0;
            foreach (string key in this.r_applicationData.Keys)
            {
                // Only save the ones that could be serialized.
                if (this.r_applicationData[key] is IXmlSerializable)
                {
                    ++count;
                }
            }

            writer.WriteAttributeString(COUNT, count.ToString());
            foreach (string key in this.r_applicationData.Keys)
            {
                // Only save the ones that could be serialized.
                if (this.r_applicationData[key] is IXmlSerializable && key == AMP_PLOTS)
                {
                    writer.WriteStartElement(APP_DATA);
                    writer.WriteAttributeString(KEY, key);
                    writer.WriteAttributeString(TYPE_ASSEMBLY_QUALIFIED_NAME, this.r_applicationData[key].GetType().AssemblyQualifiedName);
                    (this.r_applicationData[key] as IXmlSerializable).WriteXml(writer);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Function to generate a new IAnalysisCriteriaBaselineCorrectionData as 
        /// generate action, every time a new one is generated.
        /// </summary>
        /// <returns>Return a IAnalysisCriteriaBaselineCorrectionData type.</returns>
        private static GenerateAction<IAnalysisCriteriaBaselineCorrectionData> DefaultBaselineCorrectionCycleData = () =>
        {
            return new BaselineCorrectionData();
        };

        /// <summary>
        /// Function to generate a new OpticalPathList as the generate action, every 
        /// time a new one is generated.
        /// </summary>
        /// <returns>Return a OpticalPathList containing IAnalysisCriteriaBaselineCorrectionData type.</returns>
        private GenerateAction<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> DefaultGenerateAction = () =>
        {
            OpticalPathList<IAnalysisCriteriaBaselineCorrectionData> list = new OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>();
            list.InitializeDefault(DefaultBaselineCorrectionCycleData);
            // Every well gets six optical path slots. Serialization writes and reads as many paths
            // as ElementCount reports.
            list.SetElementCount(OpticalPathList<bool>.APP_DEFAULT_PLATE_OPTICAL_PATH_COUNT);
            return list;
        };
    }
}
