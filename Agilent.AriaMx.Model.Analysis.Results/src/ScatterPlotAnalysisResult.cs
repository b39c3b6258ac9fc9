namespace Agilent.AriaMx.Model.Analysis.Results
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.ExceptionHandling;
    using Agilent.AriaMx.Math;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Model.PlateRunData;

    public class ScatterPlotAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
    {
        #region Private Fields

        /// <summary>
        /// Minimum number of control wells for a dye (NTC wells carrying the dye plus the opposite
        /// allele's positive controls) before P-values are computed; ComputePValues also requires
        /// at least this many actual baseline readings.
        /// </summary>
        private const int MIN_PR_CONTROL_WELLS = 3;
        /// <summary>
        /// Zero-based cycle index for the plate being processed. ComputeAnalysisResult sets it per
        /// plate, and the instrument-data handlers overwrite it too; GetPointData reads it as the
        /// array index for last-cycle terms and GetFinalCallResult uses it as the threshold-cycle
        /// cut-off.
        /// </summary>
        private int m_analysisLastCycleNumber = 0;
        /// <summary>
        /// Coordinate given to a real-time dR or dRn point whose well has no threshold cycle.
        /// ComputeAnalysisResult copies the plate's cycle index into it, so with a segment of 40
        /// cycles such a point lands at 39.
        /// </summary>
        private double m_maxPointValue = 0.0;

        /// <summary>
        /// MultiPlateRunScreenSetModel object
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel = null;

        /// <summary>
        /// ProtocolType 
        /// </summary>
        private ProtocolType m_protocolType;

        /// <summary>
        /// ThresholdAnalysisResult object
        /// </summary>
        private ThresholdAnalysisResult m_thresholdResult = null;

        /// <summary>
        /// WellAnalysisResult object
        /// </summary>
        private WellAnalysisResult m_wellResult = null;

        /// <summary>
        /// hasErrors variable 
        /// </summary>
        private bool m_hasErrors = false;

        /// <summary>
        /// ScatterPointType variable 
        /// </summary>
        private AnalysisTerm m_scatterPointType;

        /// <summary>
        /// TermSettings property
        /// </summary>
        private AnalysisTermSettings m_termSettings = null;
        /// <summary>
        /// Plate index to zero-based analysis cycle index. Entries come from GetLastCycleNumber or
        /// from SetAnalysisLastCycleNumber; a stored -1 means the cycle was not known and makes
        /// ComputeAnalysisResult look it up again.
        /// </summary>
        private Dictionary<int, int> m_plateLastCycles = null;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterPlotAnalysisResult"/> class.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">multiPlateRunScreenSetModel parameter</param>
        /// <param name="thresholdResult">thresholdResult parameter</param>
        /// <param name="wellResult">threshold parameter</param>
        public ScatterPlotAnalysisResult(
            MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
            ThresholdAnalysisResult thresholdResult,
            WellAnalysisResult wellResult)
        {
            // The allele dyes start empty and are filled per plate in ComputeAnalysisResult, so
            // the validation run inside this constructor always marks the setup as having errors.
            this.AlleleA = string.Empty;
            this.AlleleB = string.Empty;
            
            // attach all event
            m_thresholdResult = thresholdResult;
            // These fields are set before the plate loop below because ValidateAnalysisSetup reads
            // m_wellResult and GetLastCycleNumber reads m_multiPlateRunScreenSetModel.
            m_wellResult = wellResult;
            m_multiPlateRunScreenSetModel = multiPlateRunScreenSetModel;
            // Only the first plate's protocol decides the mode; the protocols of the other plates
            // in the set are not consulted.
            ProtocolType protocolType = multiPlateRunScreenSetModel[0].CurrentProtocolType;
            
            m_maxPointValue = 0.0;

            // The allele protocols stand for the scatter modes: a plate read is an end-point
            // scatter, every other allele protocol a real-time one.
            m_protocolType = protocolType == ProtocolType.AlleleDiscriminationPlateRead ? ProtocolType.EndPoint
                : protocolType == ProtocolType.EndPoint || protocolType == ProtocolType.RealTimeMelt ? protocolType : ProtocolType.RealTimePCR;

            // Plate additions and removals rebuild the cycle cache; they do not trigger a
            // recompute by themselves.
            m_multiPlateRunScreenSetModel.PlateAdded += new EventHandler(MultiPlateRunScreenSetModel_PlateAdded);
            m_multiPlateRunScreenSetModel.PlateRemoved += new EventHandler(MultiPlateRunScreenSetModel_PlateRemoved);
            // Created before the loop, which adds one entry per plate index.
            m_plateLastCycles = new Dictionary<int, int>();

            // Attach all handlers
            for (int index = 0; index < multiPlateRunScreenSetModel.PlateCount; index++)
            {
                // A plate without allele discrimination settings gets no association handler;
                // Dispose performs the same null test when detaching.
                if (multiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings != null)
                {
                    multiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleAssociationChanged += this.AlleleDiscriminationAnalysisSettings_AlleleAssociationChanged;
                }

                // Each of the three instrument-data events refreshes the cached cycle index for
                // every visible plate, not only for the plate that sent it.
                multiPlateRunScreenSetModel[index].PlateRunInstrumentData.InstrumentDataChanged += this.InstrumentDataChanged;
                multiPlateRunScreenSetModel[index].PlateRunInstrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
                multiPlateRunScreenSetModel[index].PlateRunInstrumentData.InstrumentDataStructureChanged += PlateRunInstrumentData_InstrumentDataStructureChanged;
                // A confidence level change matters because end-point calls compare each P-value
                // with ConfidenceLevel divided by 100.
                multiPlateRunScreenSetModel[index].AnalysisScreenModel.AnalysisCriteria.ConfidenceLevelChanged += this.ConfidenceLevelChanged;

                // This pass sets m_hasErrors from the setup as it stands now;
                // ComputeAnalysisResult clears the flag and validates each plate again before any
                // result is built.
                this.ValidateAnalysisSetup(index);
                // Each plate index gets an entry up front. GetAnalysisLastCycleNumber looks up an
                // index with no entry afresh.
                m_plateLastCycles.Add(index, GetLastCycleNumber(index));
            }

            // End-point mode: P-value and increase sets are allocated and the well result is
            // watched, because P-values are derived from its R and Rn readings. RPre is the
            // default term until the term settings below replace it.
            if (m_protocolType == ProtocolType.EndPoint)
            {
                this.PValues = new PlateDataSet<double>();
                this.Increase = new PlateDataSet<bool>();
                // Only end-point mode listens to the well result; in real-time mode recomputation
                // is driven by the threshold result instead.
                wellResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(this.WellResult_AnalysisResultChanged);
                m_scatterPointType = AnalysisTerm.RPre;
            }
            else if (m_protocolType == ProtocolType.RealTimePCR || m_protocolType == ProtocolType.RealTimeMelt)
            {
                // Real-time mode needs the threshold result for Ct-based points and calls. Without
                // one, no threshold handler is attached and the term keeps its default value
                // unless term settings supply one.
                if (thresholdResult != null)
                {
                    // The handler simply recomputes; the new threshold cycles are read from
                    // m_thresholdResult when points are built.
                    thresholdResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(this.ThresholdResult_AnalysisResultChanged);
                    m_scatterPointType = AnalysisTerm.RLastFluoroscence;
                }
            }

            // Both result maps start empty and are filled lazily: ScatterPlotResults by plate
            // index, ThresholdFluoroscenceValues by analysis term.
            this.ScatterPlotResults = new Dictionary<int, List<ScatterPoint>>();
            this.ThresholdFluoroscenceValues = new Dictionary<AnalysisTerm, PlateDataSet<double>>();
            // The type tag is fixed here and is also the type carried by every
            // AnalysisResultChanged event this object raises.
            this.AnalysisType = AnalysisResultType.ScatterPlotAnalysisResult;

            // Attach all handlers
            if (multiPlateRunScreenSetModel != null)
            {
                if (multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += new EventHandler<FilterChangedEventArgs>(this.FilterModel_OnFilterChange);
                }

                // When term settings are present they override the protocol default chosen above
                // and keep the scatter term in step with the user's selection.
                m_termSettings = multiPlateRunScreenSetModel.AnalysisModel.TermSettings;
                if (m_termSettings != null)
                {
                    // End-point mode takes the plate-read term and the real-time modes take the
                    // real-time term.
                    m_scatterPointType = m_protocolType == ProtocolType.EndPoint ? m_termSettings.AllelePlateReadTerm : m_termSettings.AlleleRealTimeTerm;
                    // Later term changes arrive through TermSettings_PropertyChanged, which writes
                    // the field directly and then recomputes.
                    m_termSettings.PropertyChanged += this.TermSettings_PropertyChanged;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// AnalysisResultChanged Event Handler
        /// </summary>
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Allele A dye name, compared with the dye assigned on each well path to pair wells and to
        /// pick the optical path for allele A; it is empty until ComputeAnalysisResult reads the
        /// plate's allele settings.
        /// </summary>
        public string AlleleA { get; private set; }

        /// <summary>
        /// Allele B dye name, used in the same way as AlleleA; ValidateAnalysisSetup fails the
        /// plate if either name is empty.
        /// </summary>
        public string AlleleB { get; private set; }

        /// <summary>
        /// Gets or sets PValues property
        /// </summary>
        public PlateDataSet<double> PValues { get; set; }

        /// <summary>
        /// Gets increase property
        /// </summary>
        public PlateDataSet<bool> Increase { get; private set; }

        /// <summary>
        /// Gets or sets ScatterPointType property
        /// </summary>
        public AnalysisTerm ScatterPointType
        {
            get
            {
                return m_scatterPointType;
            }

            // Setting a different term recomputes everything at once; assigning the current value
            // does nothing.
            set
            {
                // Comparing first avoids a full recompute over all plates when the value is
                // unchanged.
                if (m_scatterPointType != value)
                {
                    m_scatterPointType = value;

                    this.ComputeAnalysisResult();
                }
            }
        }

        /// <summary>
        /// Scatter points per plate index. A plate that is hidden or fails validation during a
        /// compute keeps the list it had before, because its entry is only replaced when points are
        /// computed for it.
        /// </summary>
        public Dictionary<int, List<ScatterPoint>> ScatterPlotResults { get; private set; }

        /// <summary>
        /// Per analysis term, the value of every selected well path that has a dye, indexed by
        /// plate, well and path; cells are overwritten on each recompute of the plate.
        /// </summary>
        public Dictionary<AnalysisTerm, PlateDataSet<double>> ThresholdFluoroscenceValues { get; private set; }

        public bool HasData
        {
            get;
            private set;
        }

        /// <summary>
        /// Set once in the constructor to ScatterPlotAnalysisResult.
        /// </summary>
        public AnalysisResultType AnalysisType { get; private set; }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Handles property changed event property of TermSettings
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">e parameter of System.ComponentModel.PropertyChangedEventArgs type</param>
        private void TermSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three setting names affect the scatter; any other property change is
            // ignored and causes no recompute.
            if (e.PropertyName == "AlleleRealTimeTerm" || e.PropertyName == "AllelePlateReadTerm" || e.PropertyName == "ThresholdTerm")
            {
                // An end-point scatter plots only the plate-read terms, so the real-time and
                // threshold terms do not change it.
                if (e.PropertyName == "AlleleRealTimeTerm" && m_protocolType != ProtocolType.EndPoint)
                {
                    if (m_scatterPointType != m_termSettings.AlleleRealTimeTerm)
                    {
                        m_scatterPointType = m_termSettings.AlleleRealTimeTerm;
                    }
                }

                // The plate-read term is applied whatever the protocol mode is, unlike the two
                // real-time checks around it.
                if (e.PropertyName == "AllelePlateReadTerm")
                {
                    if (m_scatterPointType != m_termSettings.AllelePlateReadTerm)
                    {
                        m_scatterPointType = m_termSettings.AllelePlateReadTerm;
                    }
                }

                // A ThresholdTerm change also becomes the scatter point type of a real-time
                // scatter.
                if (e.PropertyName == "ThresholdTerm" && m_protocolType != ProtocolType.EndPoint)
                {
                    if (m_scatterPointType != m_termSettings.ThresholdTerm)
                    {
                        m_scatterPointType = m_termSettings.ThresholdTerm;
                    }
                }

                // The recompute runs for any of the three names even when the field did not
                // change, for example a ThresholdTerm change in end-point mode.
                this.ComputeAnalysisResult();
            }
        }

        /// <summary>
        /// Handles OnFilterChange Event of FilterModel
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">e parameter of FilterChangedEventArgs type</param>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // A filter change can hide plates or allele dyes, which ComputeAnalysisResult and
            // ValidateAnalysisSetup check, so everything is recomputed.
            this.ComputeAnalysisResult();
        }

        /// <summary>
        /// Handles AnalysisResultChanged Event of WellResult
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">e parameter of AnalysisResultEventArgs type</param>
        private void WellResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            if (m_protocolType == ProtocolType.EndPoint)
            {
                // Compute PValues whenever the well result changes,
                // Because the PValues based on Sigmoidal curve fit data
                this.PValues = new PlateDataSet<double>();
                this.Increase = new PlateDataSet<bool>();

                try
                {
                    // ErrorManager logging is started with this object, which implements
                    // IAnalysisErrorHandler, and the finally block stops it even if ComputePValues
                    // throws.
                    ErrorManager.StartLogging(this);                    
                    this.ComputePValues();
                }
                finally
                {
                    ErrorManager.StopLogging(this);
                }
            }

            // ComputeAnalysisResult rebuilds PValues and Increase again for each valid plate in
            // end-point mode before computing points.
            this.ComputeAnalysisResult();
        }

        private void PlateRunInstrumentData_InstrumentDataStructureChanged(object sender, InstrumentDataStructureChangedEventArgs e)
        {
            // Only senders of type IPlateRunInstrumentData are handled; anything else leaves the
            // cache unchanged.
            IPlateRunInstrumentData instData = sender as IPlateRunInstrumentData;
            if (instData != null)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        // The refresh overwrites any value set through SetAnalysisLastCycleNumber
                        // for visible plates, and assigning through the dictionary indexer adds a
                        // missing key. Hidden plates keep their old entries.
                        m_analysisLastCycleNumber = GetLastCycleNumber(i);
                        m_plateLastCycles[i] = m_analysisLastCycleNumber; 
                    }
                }                
            }
        }

        private void PlateRunInstrumentData_InstrumentDataClearNotification(object sender, InstrumentDataClearNotification e)
        {
            // Same refresh as for a structure change: every visible plate's cycle index is looked
            // up again after data is cleared.
            IPlateRunInstrumentData instData = sender as IPlateRunInstrumentData;
            if (instData != null)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        m_analysisLastCycleNumber = GetLastCycleNumber(i);
                        m_plateLastCycles[i] = m_analysisLastCycleNumber;
                    }
                }
            }
        }

        private void InstrumentDataChanged(object sender, InstrumentDataEventArgs e)
        {
            // Same refresh for new instrument data, so a growing run moves the analysis cycle to
            // its newest last cycle.
            IPlateRunInstrumentData instData = sender as IPlateRunInstrumentData;
            if (instData != null)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        m_analysisLastCycleNumber = GetLastCycleNumber(i);
                        m_plateLastCycles[i] = m_analysisLastCycleNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the cache from scratch after a removal.
        /// </summary>
        private void MultiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
        {
            // Clearing first drops any entry whose index is now beyond the plate count, as well as
            // any manual overrides.
            m_plateLastCycles.Clear();
            for (int index = 0; index < m_multiPlateRunScreenSetModel.PlateCount; index++)
            {
                // Hidden plates get no entry; GetAnalysisLastCycleNumber and ComputeAnalysisResult
                // look them up fresh when needed.
                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(index))
                {
                    m_plateLastCycles.Add(index, GetLastCycleNumber(index));
                }                
            }

        }

        /// <summary>
        /// Adds or refreshes entries for visible plates without clearing, so hidden plates keep
        /// whatever entry they already had.
        /// </summary>
        private void MultiPlateRunScreenSetModel_PlateAdded(object sender, EventArgs e)
        {
            for (int index = 0; index < m_multiPlateRunScreenSetModel.PlateCount; index++)
            {
                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(index))
                {
                    // The key check is needed because Dictionary.Add throws on a key that already
                    // exists.
                    if (m_plateLastCycles.ContainsKey(index))
                        m_plateLastCycles[index] = GetLastCycleNumber(index);
                    else
                        m_plateLastCycles.Add(index, GetLastCycleNumber(index));
                }
            }
        }

        /// <summary>
        /// Handles AnalysisResultChanged Event of ThresholdResult
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">e parameter of AnalysisResultEventArgs type</param>
        private void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // The new threshold cycles change both the Ct point coordinates and the called state
            // of real-time wells.
            this.ComputeAnalysisResult();
        }

        /// <summary>
        /// Handles AlleleAssociationChanged Event of the allele discrimination settings
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">e parameter</param>
        private void AlleleDiscriminationAnalysisSettings_AlleleAssociationChanged(object sender, EventArgs e)
        {
            // A new allele association can change AlleleA and AlleleB, which decide how wells are
            // paired and which paths are read.
            this.ComputeAnalysisResult();
        }

        /// <summary>
        /// Handles AnalysisResultChanged Event of Confidence level changed
        /// </summary>
        /// <param name="sender">sender parameter</param>
        /// <param name="e">e parameter</param>
        private void ConfidenceLevelChanged(object sender, EventArgs e)
        {
            // The confidence level is only read in end-point calls, but the whole result is
            // recomputed.
            this.ComputeAnalysisResult();
        }

        #endregion
        /// <summary>
        /// Sets Analysis Last cycle number
        /// </summary>
        /// <param name="plateIndex">plate index</param>
        /// <param name="lastCycleNumber">last cycle number</param>
        public void SetAnalysisLastCycleNumber(int plateIndex, int lastCycleNumber)
        {
            // The dictionary indexer adds or overwrites the entry. The value is a zero-based cycle
            // index, the same form GetLastCycleNumber returns, and it lasts until an
            // instrument-data or plate event refreshes that plate. Passing -1 makes the next
            // compute look the cycle up again.
            m_plateLastCycles[plateIndex] = lastCycleNumber;
            ComputeAnalysisResult();
        }

        public int GetAnalysisLastCycleNumber(int plateIndex)
        {
            // A plate with no entry, for example a plate that was hidden when the map was rebuilt,
            // falls back to a fresh lookup, as in ComputeAnalysisResult.
            int lastCycleNumber;
            if (!m_plateLastCycles.TryGetValue(plateIndex, out lastCycleNumber))
                lastCycleNumber = GetLastCycleNumber(plateIndex);
            return lastCycleNumber;
        }

        /// <summary>
        /// Returns the amplification segment element's LastCycleNumber minus one, a zero-based
        /// index, or -1 when the plate index is out of range, no segment or element is chosen, or
        /// the data for it is absent or null. Example: an element whose LastCycleNumber is 40 gives
        /// 39.
        /// </summary>
        public int GetLastCycleNumber(int plateIndex)
        {
            int lastCycleNumber = -1;
            // A null model and a plate index at or beyond the plate count both fall through to -1.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > plateIndex)
            {
                int segId = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
                int segElementId = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AmpSegmentElementNumber;

                // A segment or element number of -1 in the criteria means no amplification step is
                // chosen.
                if (segId != -1 && segElementId != -1)
                {
                    if (m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.SegmentDataList.ContainsKey(segId))
                    {
                        if (m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.SegmentDataList[segId] != null &&
                            m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.SegmentDataList[segId].SegmentElementData.ContainsKey(segElementId))
                        {
                            if (m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.SegmentDataList[segId].SegmentElementData[segElementId] != null)
                            {
                                // Subtracting one turns the cycle count into an index into
                                // per-cycle data arrays; GetScatterPoint adds the one back for
                                // uncalled Ct points.
                                lastCycleNumber =
                                    m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.SegmentDataList[segId].SegmentElementData[segElementId].LastCycleNumber - 1;
                            }
                        }
                    }
                }
            }
            
            return lastCycleNumber;
        }

        public void ResetAnalysisResultData()
        {
        }

        #region Public Methods

        /// <summary>
        /// Compute Analysis Result
        /// </summary>
        public void ComputeAnalysisResult()
        {       
            // Errors raised anywhere in the pass are logged for this handler, and StopLogging runs
            // even if a step throws.
            try
            {
                ErrorManager.StartLogging(this); 
                
                int plateIndex;
                // Hidden plates are skipped entirely, so their previous scatter points and term
                // values remain.
                for (plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                {
                    // Do not compute analysis if the plate is filtered in (hidden)
                    if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                        continue;

                    // The cycle index comes from the cache when present, otherwise from a fresh
                    // lookup.
                    if (m_plateLastCycles.ContainsKey(plateIndex))
                        m_analysisLastCycleNumber = m_plateLastCycles[plateIndex];
                    else
                        m_analysisLastCycleNumber = GetLastCycleNumber(plateIndex);
                    // A cached -1 is retried, so a plate whose data has arrived since the cache
                    // was filled gets its real index; the retry can still return -1.
                    if (m_analysisLastCycleNumber == -1)
                        m_analysisLastCycleNumber = GetLastCycleNumber(plateIndex);
                    // Real-time dR and dRn points for wells without a threshold cycle are placed
                    // at this cycle index.
                    m_maxPointValue = m_analysisLastCycleNumber;
                    // The allele dyes are taken per plate before validation, which reads them.
                    // After the loop they hold the last visible plate's dyes. A plate with no allele
                    // settings has no dyes, so validation skips it.
                    Agilent.AriaMx.ModelNew.Analysis.AlleleDiscriminationAnalysis alleleSettings =
                        m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;
                    this.AlleleA = alleleSettings != null ? alleleSettings.AlleleADye : string.Empty;
                    this.AlleleB = alleleSettings != null ? alleleSettings.AlleleBDye : string.Empty;

                    // ValidateAnalysisSetup only ever sets the flag to true, so it is reset per
                    // plate; otherwise one failing plate would block every later plate.
                    m_hasErrors = false;

                    this.ValidateAnalysisSetup(plateIndex);

                    // A plate that fails validation gets no new points or values and raises no
                    // error of its own here.
                    if (!m_hasErrors)
                    {
                        // P-values must exist before ComputeScatterPoints, because allele calls in
                        // end-point mode read PValues and Increase.
                        if (m_protocolType == ProtocolType.EndPoint)
                        {
                            this.PValues = new PlateDataSet<double>();
                            this.Increase = new PlateDataSet<bool>();
                            this.ComputePValues();
                        }
                        
                        // Points are built for this plate only, using the allele dyes and cycle
                        // index set above.
                        this.ComputeScatterPoints(plateIndex);
                        this.ComputeThresholdFluorescenceValues(plateIndex);
                    }
                }

                // The event is raised once per pass, even when every plate was hidden or failed
                // validation.
                AnalysisResultEventArgs e = 
                    new AnalysisResultEventArgs(AnalysisResultType.ScatterPlotAnalysisResult);

                this.OnAnalysisResultChanged(e);
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// Calls OnAnalysisResultChanged event whenever AnalysisResult changed
        /// </summary>
        /// <param name="e">e parameter</param>
        protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
        {
            // Dispose sets the delegate to null, so after disposal no event is raised.
            if (this.AnalysisResultChanged != null)
            {
                this.AnalysisResultChanged(this, e);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Marks m_hasErrors when the well result has no data, either allele dye is empty, either
        /// allele dye is hidden by the plate's dye filter, no wells are selected, or the term needs
        /// a reference dye that the protocol lacks. It never clears the flag; the caller resets it.
        /// </summary>
        private void ValidateAnalysisSetup(int plateIndex)
        {
            try
            {
                IPlateProtocolModel plateProtocol =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                IPlateSetupScreenModel setupScreen =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel;

                // The branches of this chain differ only in which condition matched; each of them
                // just sets the flag.
                if (!m_wellResult.HasData)
                {
                    m_hasErrors = true;
                }
                else if (string.IsNullOrEmpty(this.AlleleA) && string.IsNullOrEmpty(this.AlleleB))
                {
                    // Check if Alleles are selected
                    m_hasErrors = true;
                }
                else if (string.IsNullOrEmpty(this.AlleleA))
                {
                    m_hasErrors = true;
                }
                else if (string.IsNullOrEmpty(this.AlleleB))
                {
                    m_hasErrors = true;
                }
                else if (m_multiPlateRunScreenSetModel != null && 
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    // Check whether the allele dyes are filtered out
                    if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(this.AlleleA) &&
                        m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(this.AlleleB))
                    {
                        // DyeFilter is indexed by plate; a dye listed there is hidden for that
                        // plate, and a hidden allele dye fails validation.
                        m_hasErrors = true;
                    }
                    else if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(this.AlleleA))
                    {
                        m_hasErrors = true;
                    }
                    else if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(this.AlleleB))
                    {
                        m_hasErrors = true;
                    }
                }

                // Checked independently of the chain above: a plate with no selected wells has
                // nothing to plot.
                IntegerVector wellsSelected = setupScreen.ShallowPlateSelection.GetSelectedWells();
                if (wellsSelected.Length == 0)
                {
                    m_hasErrors = true;
                }
                
                // Normalized terms divide by the reference dye, so a protocol with
                // ReferenceDyeIndex -1 cannot supply them.
                if (this.IsReferenceDyeRequired())
                {
                    if (m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex == -1)
                    {
                        m_hasErrors = true;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Indexes SegmentDataList and SegmentElementData directly with the criteria's segment
        /// numbers, without the key checks GetLastCycleNumber makes, so the amplification segment
        /// and element must exist in the data before this is called.
        /// </summary>
        public bool IsPlateReadCycleValid(int plateIndex, int cycleNumber)
        {
            bool isValid = false;
            // The segment element the analysis reads (its amplification marker) is inspected. The
            // cycle counts as valid if any well, path or plateau step holds fluorescence for it.
            IAnalysisCriteria criteria = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria;
            // Wells, optic paths and plateau steps are keyed dictionaries; the key of
            // FluorescentStepData is compared with cycleNumber as given.
            SegmentElementData data = m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.SegmentDataList[criteria.AmpSegmentNumber].SegmentElementData[criteria.AmpSegmentElementNumber];
            foreach (KeyValuePair<int, WellData> wellRD in data.WellData)
            {
                WellData wellData = wellRD.Value;
                foreach (KeyValuePair<int, OpticPathData> opd in wellData.PathData)
                {
                    OpticPathData opticPathData = opd.Value;  
                    foreach (KeyValuePair<int, StepData> sd in opticPathData.PlateauStepData)
                    {
                        StepData stepData = sd.Value;
                        if (stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            isValid = true;
                        }
                    }
                    // Once a match is found, the path and well loops stop; the step loop above
                    // still finishes its current path.
                    if (isValid)
                        break;
                }
                if (isValid)
                    break;
            }

            return isValid;
        }

        /// <summary>
        /// Get alleleGDefaults
        /// </summary>
        /// <param name="alleleADye">alleleADye</param>
        /// <param name="alleleBDye">alleleBDye this property</param>
        private void GetAlleleDefaults(out string alleleADye, out string alleleBDye)
        {
            try
            {
                alleleADye = string.Empty;
                alleleBDye = string.Empty;

                IPlateProtocolModel plateProtocol = 
                    m_multiPlateRunScreenSetModel[0].PlateSetupScreenModel.PlateProtocol;
                AnalysisSettings analysisSettings = 
                    m_multiPlateRunScreenSetModel[0].AnalysisScreenModel;

                // Once both names are filled, the remaining wells are still visited but skipped by
                // this check.
                for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
                {
                    if (string.IsNullOrEmpty(alleleADye) || string.IsNullOrEmpty(alleleBDye))
                    {
                        if (analysisSettings.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex))
                        {
                            for (int channelIndex = 0; channelIndex < plateProtocol.OpticalPathCount; channelIndex++)
                            {
                                // Paths with no dye assigned are skipped, as are paths carrying
                                // the protocol's reference dye.
                                if (plateProtocol[wellIndex][channelIndex].AssignedDyeName != null)
                                {
                                    if (plateProtocol[wellIndex][channelIndex].AssignedDyeName != plateProtocol.ReferenceDye)
                                    {
                                        if (string.IsNullOrEmpty(alleleADye))
                                        {
                                            alleleADye = plateProtocol[wellIndex][channelIndex].AssignedDyeName;
                                        }
                                        else if (string.IsNullOrEmpty(alleleBDye))
                                        {
                                            alleleBDye = plateProtocol[wellIndex][channelIndex].AssignedDyeName;
                                            // Leaves the path loop as soon as B is found; the
                                            // outer condition then skips every later well.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns selected wells of the given type that carry the dye on some optical path; a
        /// plate with no match gives an empty list.
        /// </summary>
        private List<int> GetWellsWithDye(
            int plateIndex, QpcrWellType wellType, string dyeName)
        {
            List<int> wellNumbers = new List<int>();
            IPlateProtocolModel plateProtocol = 
                m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
            AnalysisSettings analysisSettings = 
                m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;

            for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
            {
                if (analysisSettings.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
                    plateProtocol[wellIndex].WellType != null && 
                    plateProtocol[wellIndex].WellType.Equals(wellType))
                {
                    // A well is added once per matching path, so a dye assigned on two paths of
                    // one well adds that well twice.
                    for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
                    {
                        if (plateProtocol[wellIndex][pathIndex].AssignedDyeName == dyeName)
                        {
                            wellNumbers.Add(wellIndex);
                        }
                    }
                }
            }

            return wellNumbers;
        }

        /// <summary>
        /// For an allele dye, returns the selected wells typed as the other allele's positive
        /// control: allele A gets ALLELE_B_POSITIVE_CONTROL wells and allele B gets
        /// ALLELE_A_POSITIVE_CONTROL wells. Those wells serve as negative controls for this dye.
        /// Any other dye, or an empty name, gives an empty list.
        /// </summary>
        private List<int> GetDyeNegativeControlWells(int plateIndex, string dyeName)
        {
            List<int> wellNumbers = new List<int>();
            string alleleDye = string.Empty;
            QpcrWellType alleleControlType = QpcrWellType.NULL;

            if (!string.IsNullOrEmpty(dyeName))
            {
                // When AlleleA and AlleleB are the same name, the Equals test below chooses the
                // allele A mapping.
                if (dyeName == this.AlleleA || dyeName == this.AlleleB)
                {
                    alleleDye = dyeName;
                    alleleControlType = dyeName.Equals(this.AlleleA) ? QpcrWellType.ALLELE_B_POSITIVE_CONTROL : QpcrWellType.ALLELE_A_POSITIVE_CONTROL;
                }
            }
            
            // An empty alleleDye means the name matched neither allele, so no well is collected.
            if (alleleDye != string.Empty)
            {
                IPlateProtocolModel plateProtocol =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                AnalysisSettings analysisSettings =
                    m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;

                for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
                {
                    if (analysisSettings.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
                        plateProtocol[wellIndex].WellType != null &&
                        plateProtocol[wellIndex].WellType.Equals(alleleControlType))
                    {
                        wellNumbers.Add(wellIndex);
                    }
                }
            }

            return wellNumbers;
        }

        /// <summary>
        /// The normalized (Rn) terms and dRn depend on the reference dye, so ValidateAnalysisSetup
        /// requires one for them; plain R terms and dR do not.
        /// </summary>
        private bool IsReferenceDyeRequired()
        {
            bool isRequired = false;
            // Reads the field, so the answer follows the current scatter term rather than any term
            // passed elsewhere.
            switch(m_scatterPointType)
            {
                case AnalysisTerm.dRn:
                case AnalysisTerm.RnLastFluoroscence:
                case AnalysisTerm.dRnLastFluoroscence:
                case AnalysisTerm.RnPre:
                case AnalysisTerm.RnPost:
                case AnalysisTerm.RnPostMinusRnPre:
                    isRequired = true;
                    break;
                default:
                    break;
            }

            return isRequired;
        }

        /// <summary>
        /// Compute Scatter points
        /// </summary>
        /// <param name="plateIndex">plateIndex parameter</param>
        public void ComputeScatterPoints(int plateIndex)
        {
            // Only points with both coordinates are kept; their order follows the wells' order.
            List<ScatterPoint> scatterPoints = new List<ScatterPoint>();
            // Wells already used in a pair, so a partner found by name does not produce a second
            // point.
            List<int> processedWells = new List<int>();
            IPlateProtocolModel plateProtocol =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
            IPlateSetupScreenModel setupScreen =
                m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel;

            // Wells without a well type are never plotted.
            for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
            {
                if (setupScreen.ShallowPlateSelection.IsSelected(wellIndex) &&
                    plateProtocol[wellIndex].WellType != null && 
                    !processedWells.Contains(wellIndex))
                {
                    bool isAlleleAWell = false;
                    bool isAlleleBWell = false;
                    int alleleAWellIndex = -1;
                    int alleleBWellIndex = -1;
                    // Both flags can be set by one well when its paths carry both allele dyes; its
                    // own index is then used for both alleles.
                    for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
                    {
                        string assignedDyeName = plateProtocol[wellIndex][pathIndex].AssignedDyeName;
                        if (assignedDyeName != null && assignedDyeName == this.AlleleA)
                        {
                            isAlleleAWell = true;
                            alleleAWellIndex = wellIndex;
                        }

                        if (assignedDyeName != null && assignedDyeName == this.AlleleB)
                        {
                            isAlleleBWell = true;
                            alleleBWellIndex = wellIndex;
                        }
                    }

                    // Only allele A is here: look for a same-named well carrying allele B.
                    if (isAlleleAWell && !isAlleleBWell)
                    {
                        string wellName = plateProtocol[wellIndex].WellName;
                        if (!string.IsNullOrEmpty(wellName))
                        {
                            alleleBWellIndex = this.GetWellForAllele(plateIndex, wellName, this.AlleleB);
                            isAlleleBWell = (alleleBWellIndex != -1);
                        }
                    }

                    // Only allele B is here: look for a same-named well carrying allele A; a well
                    // with neither dye is left alone.
                    if (!isAlleleAWell)
                    {
                        if (isAlleleBWell)
                        {
                            string wellName = plateProtocol[wellIndex].WellName;
                            if (!string.IsNullOrEmpty(wellName))
                            {
                                alleleAWellIndex = this.GetWellForAllele(plateIndex, wellName, this.AlleleA);
                                isAlleleAWell = (alleleAWellIndex != -1);
                            }
                        }
                    }

                    // A point needs both alleles; a well with no partner found gives no point.
                    if (isAlleleAWell)
                    {
                        if (isAlleleBWell)
                        {
                            try
                            {
                                ScatterPoint scatterPoint =
                                        this.GetScatterPoint(
                                            m_scatterPointType,
                                            plateIndex,
                                            alleleAWellIndex,
                                            alleleBWellIndex);

                                // NaN means a coordinate had no data; in real-time dR and dRn mode
                                // a missing threshold cycle is already replaced by
                                // m_maxPointValue, so those points are kept.
                                if (!Double.IsNaN(scatterPoint.XValue) && 
                                    !Double.IsNaN(scatterPoint.YValue))
                                {
                                    // Point numbers are 1-based positions among the kept points,
                                    // so they stay consecutive when points are dropped.
                                    scatterPoint.PointNumber = scatterPoints.Count + 1;
                                    scatterPoints.Add(scatterPoint);
                                }

                                // A well paired with itself is recorded once.
                                if (alleleAWellIndex != alleleBWellIndex)
                                {
                                    processedWells.Add(alleleAWellIndex);
                                    processedWells.Add(alleleBWellIndex);
                                }
                                else
                                {
                                    processedWells.Add(alleleAWellIndex);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Error parameters are set before each report so the error is tied
                                // to the plate and well; the path is given as -1. Both wells of a
                                // pair get an entry.
                                ErrorManager.SetErrorParameters(ErrorType.ScatterPlotError, new WellPathErrorParam(plateIndex, alleleAWellIndex, -1));
                                ErrorManager.ReportError(new ExceptionError(ex));
                                // Failed wells are not marked processed, so a failing partner well
                                // can be visited and reported again later in the loop.
                                if (alleleAWellIndex != alleleBWellIndex)
                                {
                                    ErrorManager.SetErrorParameters(ErrorType.ScatterPlotError, new WellPathErrorParam(plateIndex, alleleBWellIndex, -1));
                                    ErrorManager.ReportError(new ExceptionError(ex));
                                }
                            }
                        }
                    }
                }
            }

            // The whole list for the plate is replaced, so points from an earlier pass do not
            // remain.
            if (this.ScatterPlotResults.ContainsKey(plateIndex))
            {
                this.ScatterPlotResults[plateIndex] = scatterPoints;
            }
            else
            {
                this.ScatterPlotResults.Add(plateIndex, scatterPoints);
            }
        }

        /// <summary>
        /// Fills the point's well data and allele group. For Ct terms (dR, dRn) an allele that is
        /// not called is placed at the last cycle number instead of its value. Example: a segment
        /// of 40 cycles (index 39) with A called at a stored threshold cycle of 22.4 and B not
        /// called gives X = 23.4 and Y = 40. If either well index is -1, the point is returned
        /// without these values.
        /// </summary>
        private ScatterPoint GetScatterPoint(AnalysisTerm term, int plateIndex, int alleleAWellIndex, int alleleBWellIndex)
        {
            ScatterPoint point = new ScatterPoint();

            IPlateProtocolModel plateProtocol =
                m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

            // Both indices are needed because the wells' names, types and dye paths are read from
            // the protocol.
            if (alleleAWellIndex != -1 && alleleBWellIndex != -1)
            {
                point.WellName =
                    plateProtocol[alleleAWellIndex].WellName;
                point.ScatterPointWellType =
                    plateProtocol[alleleAWellIndex].WellType;
                point.AlleleAWellIndex = alleleAWellIndex;
                point.AlleleBWellIndex = alleleBWellIndex;
                point.IsIncluded = true;
                // The group is computed first because, for Ct terms, it decides which coordinates
                // come from data.
                point.AlleleGroup = this.GetAlleleGroup(plateIndex, alleleAWellIndex, alleleBWellIndex);
                // The property returns the same field as m_scatterPointType, which is also the
                // term the caller passes in.
                if (this.ScatterPointType == AnalysisTerm.dR || this.ScatterPointType == AnalysisTerm.dRn)
                {
                    switch (point.AlleleGroup)
                    {
                        case AlleleGroup.AlleleA:
                            point.XValue =
                                this.GetPointData(
                                        term,
                                        plateIndex,
                                        alleleAWellIndex,
                                        this.GetDyeIndex(plateIndex, alleleAWellIndex, this.AlleleA));
                            // The last cycle index plus one equals the segment's last cycle
                            // number, matching the Ct+1 scale used by GetPointData.
                            point.YValue = this.GetLastCycleNumber(plateIndex) + 1;
                            break;
                        case AlleleGroup.AlleleB:
                            point.YValue =
                                this.GetPointData(
                                        term,
                                        plateIndex,
                                        alleleBWellIndex,
                                        this.GetDyeIndex(plateIndex, alleleBWellIndex, this.AlleleB));
                            point.XValue = this.GetLastCycleNumber(plateIndex) + 1;
                            break;
                        // Both alleles called: both axes show their threshold cycles plus one.
                        case AlleleGroup.AlleleBoth:
                            point.XValue =
                                this.GetPointData(
                                        term,
                                        plateIndex,
                                        alleleAWellIndex,
                                        this.GetDyeIndex(plateIndex, alleleAWellIndex, this.AlleleA));
                            point.YValue =
                                this.GetPointData(
                                        term,
                                        plateIndex,
                                        alleleBWellIndex,
                                        this.GetDyeIndex(plateIndex, alleleBWellIndex, this.AlleleB));
                            break;
                        // Neither called: the point sits at the last cycle on both axes.
                        case AlleleGroup.AlleleNone:
                            point.XValue = this.GetLastCycleNumber(plateIndex) + 1;
                            point.YValue = this.GetLastCycleNumber(plateIndex) + 1;
                            break;
                    }
                }
                else
                {
                    // Fluorescence terms plot both values directly, whatever the allele group is.
                    point.XValue =
                        this.GetPointData(
                                term,
                                plateIndex,
                                alleleAWellIndex,
                                this.GetDyeIndex(plateIndex, alleleAWellIndex, this.AlleleA));
                    point.YValue =
                        this.GetPointData(
                                term,
                                plateIndex,
                                alleleBWellIndex,
                                this.GetDyeIndex(plateIndex, alleleBWellIndex, this.AlleleB));
                }
            }

            return point;
        }

        /// <summary>
        /// Combines the two allele calls: both called gives AlleleBoth, only one gives that allele,
        /// and neither gives AlleleNone. Each call is made on the well and path that carry its own
        /// allele dye.
        /// </summary>
        private AlleleGroup GetAlleleGroup(int plateIndex, int alleleAWellIndex, int alleleBWellIndex)
        {
            AlleleGroup alleleGroup = AlleleGroup.AlleleNone;

            IPlateProtocolModel plateProtocol =
                m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

            // GetDyeIndex returns -1 when the well does not carry the dye; that index is passed on
            // unchanged.
            int alleleADyePath = this.GetDyeIndex(plateIndex, alleleAWellIndex, this.AlleleA);
            int alleleBDyePath = this.GetDyeIndex(plateIndex, alleleBWellIndex, this.AlleleB);

            FinalCallResult alleleACall =
                this.GetFinalCallResult(
                        m_scatterPointType, 
                        plateIndex,
                        alleleAWellIndex, 
                        alleleADyePath);
            FinalCallResult alleleBCall =
                this.GetFinalCallResult(
                        m_scatterPointType, 
                        plateIndex,
                        alleleBWellIndex, 
                        alleleBDyePath);

            // The calls use m_scatterPointType, so the grouping changes with the selected term.
            if (alleleACall == FinalCallResult.Called && alleleBCall == FinalCallResult.Called)
            {
                alleleGroup = AlleleGroup.AlleleBoth;
            }
            else if (alleleACall == FinalCallResult.Called)
            {
                alleleGroup = AlleleGroup.AlleleA;
            }
            else if (alleleBCall == FinalCallResult.Called)
            {
                alleleGroup = AlleleGroup.AlleleB;
            }
            else
            {
                alleleGroup = AlleleGroup.AlleleNone;
            }

            return alleleGroup;
        }

        /// <summary>
        /// Get FinalCallResult
        /// </summary>
        /// <param name="analysisTermType">analysisTermType parameter</param>
        /// <param name="plateIndex"> plateIndex parameter</param>
        /// <param name="wellIndex">wellIndex property</param>
        /// <param name="pathIndex">pathIndex parameter</param>
        /// <returns>the FinalCallResult</returns>
        public FinalCallResult GetFinalCallResult(AnalysisTerm analysisTermType, int plateIndex, int wellIndex, int pathIndex)
        {
            FinalCallResult call = FinalCallResult.NotCalled;
            double value = 0.0;
            // Any other protocol type returns NotCalled.
            switch (m_protocolType)
            {
                case ProtocolType.RealTimePCR:
                case ProtocolType.RealTimeMelt:
                    // With no threshold result no well has a threshold cycle, so none is called.
                    if (m_thresholdResult == null)
                    {
                        break;
                    }

                    // Terms outside both lists, such as plate-read terms, leave value at 0.0, so
                    // nothing is called.
                    switch (analysisTermType)
                    {
                        case AnalysisTerm.dR:
                        case AnalysisTerm.RLastFluoroscence:
                        case AnalysisTerm.dRLastFluoroscence:
                        case AnalysisTerm.RLastByRFirstFluoroscence:
                            value = m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dR][plateIndex, wellIndex, pathIndex];
                            break;

                        case AnalysisTerm.dRn:
                        case AnalysisTerm.RnLastFluoroscence:
                        case AnalysisTerm.dRnLastFluoroscence:
                            value = m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dRn][plateIndex, wellIndex, pathIndex];
                            break;
                    }

                    // Zero is treated as no threshold cycle.
                    if (value != 0.0 && value < m_analysisLastCycleNumber)
                    {
                        call = FinalCallResult.Called;
                    }

                    break;
                // Uses the PValues and Increase sets filled by ComputePValues for the same plate,
                // well and path.
                case ProtocolType.EndPoint:                    
                    AnalysisSettings analysisSettings =
                        m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;

                    // ConfidenceLevel is a percentage; 95 becomes 0.95.
                    double confidenceLevel = 
                        analysisSettings.AnalysisCriteria.ConfidenceLevel / 100.0;

                    // The reference dye's P-value of -2 set in ComputePValues can never pass this
                    // test. Example: P-value 0.97 with an increase at 95 % confidence is called.
                    if (this.PValues[plateIndex, wellIndex, pathIndex] > confidenceLevel &&
                        this.Increase[plateIndex, wellIndex, pathIndex])
                    {
                        call = FinalCallResult.Called;
                    }

                    break;
                default:
                    break;
            }

            return call;
        }

        /// <summary>
        /// Stores GetPointData's value for every term in the mode's term collection, for every
        /// selected well path that has a dye, so values for terms other than the plotted one are
        /// available without another compute. Missing data is stored as NaN.
        /// </summary>
        private void ComputeThresholdFluorescenceValues(int plateIndex)
        {
            // The real-time collection is the default, and the branches below pick the collection
            // for each mode.
            ReadOnlyCollection<AnalysisTerm> analysisTerms = 
                AnalysisTermSettings.AlleleDiscriminationRealTimeCollection;
            if (m_protocolType.Equals(ProtocolType.EndPoint))
            {
                analysisTerms = AnalysisTermSettings.AlleleDiscriminationPlateReadCollection;
            }
            else if (m_protocolType.Equals(ProtocolType.RealTimePCR) || m_protocolType.Equals(ProtocolType.RealTimeMelt))
            {
                analysisTerms = AnalysisTermSettings.AlleleDiscriminationRealTimeCollection;
            }

            // The protocol and settings are fetched inside the term loop, once per term.
            foreach (AnalysisTerm analysisTerm in analysisTerms)
            {
                IPlateProtocolModel plateProtocol =
                        m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                AnalysisSettings analysisSettings =
                        m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;

                for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
                {
                    for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
                    {
                        if (analysisSettings.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
                            plateProtocol[wellIndex][pathIndex].AssignedDyeName != null)
                        {
                            // Uses the same per-plate cycle index and fallback value as the
                            // scatter points.
                            double value =
                                this.GetPointData(
                                        analysisTerm,
                                        plateIndex,
                                        wellIndex,
                                        pathIndex);

                            // Each term's plate data set is created the first time that term gets
                            // a value.
                            if (this.ThresholdFluoroscenceValues != null && 
                                !this.ThresholdFluoroscenceValues.ContainsKey(analysisTerm))
                            {
                                this.ThresholdFluoroscenceValues.Add(analysisTerm, new PlateDataSet<double>());
                            }

                            this.ThresholdFluoroscenceValues[analysisTerm][plateIndex, wellIndex, pathIndex] =
                                value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validating well count for CPLUS, CMINUS PValues
        /// </summary>
        /// <param name="plateIndex">plateIndex parameter</param>
        /// <param name="dyeName">dyeName parameter</param>
        /// <returns>boolean value whether wellcount as the minimum requirement</returns>
        public bool ValidateWellCountForPValues(int plateIndex, string dyeName)
        {
            bool hasValidWellCount = false;
            // Despite the method name, these are the other allele's positive-control wells.
            int allelePosControlWells =
                    this.GetDyeNegativeControlWells(
                            plateIndex,
                            dyeName).Count;
            // NTC wells count only if they carry this dye on some path.
            int ntcWells =
                    this.GetWellsWithDye(
                            plateIndex,
                            Agilent.AriaMx.ModelNew.PlateSetup.QpcrWellType.NTC,
                            dyeName).Count;

            // The count is of wells, not of readings; ComputePValues checks the readings
            // separately.
            if ((allelePosControlWells + ntcWells) >= MIN_PR_CONTROL_WELLS)
            {
                hasValidWellCount = true;
            }

            return hasValidWellCount;
        }

        /// <summary>
        /// Compute P-values for the End-Point Allele 
        /// Discrimination Scatter Plot Analysis.
        /// </summary>
        private void ComputePValues()
        {
            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                // Do not compute analysis if the plate is filtered in (hidden)
                if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                    continue;

                IPlateProtocolModel plateProtocol =
                        m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                AnalysisSettings analysisSettings =
                        m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;

                // GetDisplayTargets yields the dye names shown for the plate; each is handled on
                // its own path.
                foreach (string dyeName in
                        m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.GetDisplayTargets())
                {
                    // Do not compute PValues if the well count is 
                    // insufficient
                    bool hasValidWellCount = this.ValidateWellCountForPValues(plateIndex, dyeName);

                    // Dyes with too few controls get no P-values, so their wells are never called
                    // in end-point mode.
                    if (hasValidWellCount)
                    {
                        // Get ntc and positive control wells
                        List<int> ntcWells =
                            this.GetWellsWithDye(
                                    plateIndex,
                                    Agilent.AriaMx.ModelNew.PlateSetup.QpcrWellType.NTC,
                                    dyeName);
                        // Again the other allele's positive controls, which join the NTC wells as
                        // the baseline.
                        List<int> positiveControlWells =
                            this.GetDyeNegativeControlWells(
                                    plateIndex,
                                    dyeName);

                        // Compute the fluorescence value of Negative control wells
                        IntegerVector negativeControlWells = new IntegerVector();
                        // The baseline set is the NTC wells followed by the control wells; a well
                        // found in both lists appears twice.
                        negativeControlWells.Data.AddRange(ntcWells);
                        negativeControlWells.Data.AddRange(positiveControlWells);
                        // Values depend on m_scatterPointType; a term with no case in
                        // GetDyeDataFromSpecificWells gives an empty baseline and therefore no
                        // P-values.
                        IDataDoubleVector baselineValue =
                            this.GetDyeDataFromSpecificWells(
                                        plateIndex,
                                        negativeControlWells,
                                        dyeName);

                        double sum = 0.0;
                        // The baseline mean is kept for the increase test; with no readings it
                        // stays 0.
                        if (baselineValue.Length > 0)
                        {
                            sum = baselineValue.GetMean();
                        }

                        for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
                        {
                            // GetDyeDataFromSpecificWells skips wells that lack data for the pre
                            // and post terms, so the baseline can hold fewer readings than the
                            // three wells counted; this requires three actual readings.
                            if (analysisSettings.PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
                                baselineValue.Length >= MIN_PR_CONTROL_WELLS)
                            {
                                // The dye's path comes from the protocol rather than from each
                                // well, so every well uses the same path.
                                int pathIndex = plateProtocol.GetPathForAssignedDye(dyeName);
                                ErrorManager.SetErrorParameters(ErrorType.PValueError, new WellPathErrorParam(plateIndex, wellIndex, pathIndex));
                                // Set before the calculation so any error reported for this well
                                // is recorded against its plate, well and path.
                                if (dyeName == plateProtocol.ReferenceDye)
                                {
                                    PValues[plateIndex, wellIndex, pathIndex] = -2;
                                    Increase[plateIndex, wellIndex, pathIndex] = false;
                                    continue;
                                }

                                IntegerVector wells = new IntegerVector();
                                int replicateIndex = plateProtocol[wellIndex].ReplicateIndex;

                                // Without replicate grouping, or for a well in no group, only the
                                // well itself is used.
                                if (replicateIndex == -1 ||
                                    !m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
                                {
                                    wells.Add(wellIndex);
                                }
                                else
                                {
                                    // With replicates, the whole group's wells are used, so every
                                    // member of a group gets the same P-value and increase.
                                    wells = plateProtocol.GetReplicateInfo()[replicateIndex];
                                }
                                
                                // Readings are taken with the same term and the same collection
                                // choice as the baseline.
                                IDataDoubleVector wellFluorescenceValue =
                                        this.GetDyeDataFromSpecificWells(
                                                plateIndex,
                                                wells,
                                                dyeName);

                                double probabilityResult;
                                try
                                {
                                    // A failure skips this well; its earlier P-value and Increase
                                    // cells are left as they were in the new data sets.
                                    probabilityResult = Agilent.AriaMx.Math.Math.ProbabilityCalculator.GetProbability(
                                                    baselineValue,
                                                    wellFluorescenceValue);
                                }
                                catch (Exception ex)
                                {
                                    // A well with no reading, or a single one, has no P-value:
                                    // its error is recorded and the other wells go on.
                                    ErrorManager.ReportError(new ExceptionError(ex));
                                    continue;
                                }
                                
                                // Example: a probability of 0.02 gives a P-value of 0.98, which
                                // passes a 95 % confidence level.
                                this.PValues[plateIndex, wellIndex, pathIndex] = (1.0 - probabilityResult);

                                double totalValue = 0.0;

                                // An empty reading set leaves the mean at 0.
                                if (wellFluorescenceValue.Length > 0)
                                {
                                    totalValue = wellFluorescenceValue.GetMean();
                                }

                                // Example: a baseline mean of 1000 and a well mean of 5200 give
                                // true; a well at or above the control mean counts as increased.
                                this.Increase[plateIndex, wellIndex, pathIndex] =
                                        (totalValue >= sum);
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Collects one value per well for the current scatter term, on the dye's path. Pre and
        /// post terms add nothing for a well that lacks the needed reading; the difference and
        /// ratio terms add 0 instead. Terms with no case add nothing at all.
        /// </summary>
        private DataDoubleVector GetDyeDataFromSpecificWells(
                                    int plateIndex,
                                    IntegerVector wells,
                                    string dyeName)
        {
            DataDoubleVector dataValue = new DataDoubleVector();

            IPlateProtocolModel plateProtocol =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

            // A dye that is not on the protocol gives whatever path GetPathForAssignedDye returns;
            // every well is read at that path.
            int pathIndex = plateProtocol.GetPathForAssignedDye(dyeName);
            bool useReplicates =
                    m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            WellAnalysisResultDataCollection rValues = null;
            WellAnalysisResultDataCollection rnValues = null;
            // With replicates the individual well values are read; otherwise the plain R and Rn
            // collections are used.
            if (useReplicates)
            {
                rValues = m_wellResult.RIndividualValues;
                rnValues = m_wellResult.RnIndividualValues;
            }
            else
            {
                rValues = m_wellResult.RValues;
                rnValues = m_wellResult.RnValues;
            }

            double sum;

            foreach (int wellIndex in wells)
            {
                // Switches on the field rather than on a parameter, so the readings follow the
                // plotted term.
                switch (m_scatterPointType)
                {
                    case AnalysisTerm.RPre:
                        if (rValues != null &&
                                        rValues.HasData &&
                                        rValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data.Length > 0)
                        {
                            // Data[0] is the pre read and the last reading the post read (Data[1] of
                            // two-reading data, the last cycle of a converted run).
                            // Only the terms below read these. A well that lacks the needed
                            // element is skipped and adds no value.
                            dataValue.Add(
                                rValues[plateIndex, wellIndex, pathIndex].Data[0]);
                        }

                        break;

                    // The post read is the last element, which needs at least two readings; a
                    // single reading is treated as a pre read only.
                    case AnalysisTerm.RPost:
                        if (rValues != null &&
                                        rValues.HasData &&
                                        rValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data.Length > 1)
                        {
                            dataValue.Add(
                                rValues[plateIndex, wellIndex, pathIndex].Data[rValues[plateIndex, wellIndex, pathIndex].Data.Length - 1]);
                        }

                        break;

                    case AnalysisTerm.RnPre:
                        if (rnValues != null &&
                                        rnValues.HasData &&
                                        rnValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rnValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rnValues[plateIndex, wellIndex, pathIndex].Data.Length > 0)
                        {
                            dataValue.Add(
                                rnValues[plateIndex, wellIndex, pathIndex].Data[0]);
                        }

                        break;

                    case AnalysisTerm.RnPost:
                        if (rnValues != null &&
                                        rnValues.HasData &&
                                        rnValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rnValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rnValues[plateIndex, wellIndex, pathIndex].Data.Length > 1)
                        {
                            dataValue.Add(
                                rnValues[plateIndex, wellIndex, pathIndex].Data[rnValues[plateIndex, wellIndex, pathIndex].Data.Length - 1]);
                        }

                        break;

                    // sum is reset per well so a well without data adds 0 rather than the previous
                    // well's value.
                    case AnalysisTerm.RPostMinusRPre:
                        sum = 0.0;
                        if (rValues != null &&
                                        rValues.HasData &&
                                        rValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data.Length > 1)
                        {
                            sum =
                                rValues[plateIndex, wellIndex, pathIndex].Data[rValues[plateIndex, wellIndex, pathIndex].Data.Length - 1] -
                                    rValues[plateIndex, wellIndex, pathIndex].Data[0];
                        }

                        // Wells lacking two readings still add 0 here, so they pull the baseline
                        // mean down. Example: controls of 300, 320 and a missing well give a mean
                        // of about 207.
                        dataValue.Add(sum);

                        break;

                    case AnalysisTerm.RnPostMinusRnPre:
                        sum = 0.0;
                        if (rnValues != null &&
                                        rnValues.HasData &&
                                        rnValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rnValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rnValues[plateIndex, wellIndex, pathIndex].Data.Length > 1)
                        {
                            sum =
                                rnValues[plateIndex, wellIndex, pathIndex].Data[rnValues[plateIndex, wellIndex, pathIndex].Data.Length - 1] -
                                    rnValues[plateIndex, wellIndex, pathIndex].Data[0];
                        }

                        dataValue.Add(sum);

                        break;

                    // Like the difference terms, a well without two readings adds 0.
                    case AnalysisTerm.RPostByRPre:
                        sum = 0.0;
                        if (rValues != null &&
                                        rValues.HasData &&
                                        rValues[plateIndex, wellIndex, pathIndex] != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data != null &&
                                        rValues[plateIndex, wellIndex, pathIndex].Data.Length > 1)
                        {
                            // The post read divided by Data[0]. If Data[0] is zero, double division
                            // gives infinity or NaN rather than throwing.
                            sum =
                                rValues[plateIndex, wellIndex, pathIndex].Data[rValues[plateIndex, wellIndex, pathIndex].Data.Length - 1] /
                                    rValues[plateIndex, wellIndex, pathIndex].Data[0];
                        }

                        dataValue.Add(sum);

                        break;
                }
            }

            return dataValue;
        }

        /// <summary>
        /// Get PointData
        /// </summary>
        /// <param name="term">analysis term</param>
        /// <param name="plateIndex">plateIndex parameter</param>
        /// <param name="wellNo">wellNo property</param>
        /// <param name="pathNo">pathNo parameter</param>
        /// <returns>point value</returns>
        private double GetPointData(AnalysisTerm term, int plateIndex, int wellNo, int pathNo)
        {
            // NaN marks missing data, and ComputeScatterPoints drops such points.
            double result = double.NaN;
            switch (m_protocolType)
            {
                case ProtocolType.RealTimePCR:
                case ProtocolType.RealTimeMelt:
                    switch (term)
                    {
                        case AnalysisTerm.dR:
                            if (m_thresholdResult != null && m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dR] != null &&
                                m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dR].HasValue(plateIndex, wellNo, pathNo))
                            {
                                result = m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dR][plateIndex, wellNo, pathNo];
                            }

                            // Example: a stored threshold cycle of 21.7 gives 22.7; a well without
                            // one gives m_maxPointValue, for instance 39.
                            result = double.IsNaN(result) ? m_maxPointValue : result + 1;
                            break;

                        case AnalysisTerm.dRn:
                            if (m_thresholdResult != null && m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dRn] != null &&
                                m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dRn].HasValue(plateIndex, wellNo, pathNo))
                            {
                                result = m_thresholdResult.ThresholdCycleResults[AnalysisTerm.dRn][plateIndex, wellNo, pathNo];
                            }

                            result = double.IsNaN(result) ? m_maxPointValue : result + 1;
                            break;

                        // The reading at the analysis cycle index, which needs more readings than
                        // the index: index 39 needs at least 40.
                        case AnalysisTerm.RLastFluoroscence:
                            if (m_wellResult.RValues != null &&
                                m_wellResult.RValues.HasData &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > 0 &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > m_analysisLastCycleNumber)
                            {
                                // The index is the cached or looked-up zero-based cycle for the
                                // plate being processed.
                                result = m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[m_analysisLastCycleNumber];
                            }

                            break;

                        case AnalysisTerm.dRLastFluoroscence:
                            if (m_wellResult.DRValues != null &&
                                m_wellResult.DRValues.HasData &&
                                m_wellResult.DRValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.DRValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.DRValues[plateIndex, wellNo, pathNo].Data.Length > 0 &&
                                m_wellResult.DRValues[plateIndex, wellNo, pathNo].Data.Length > m_analysisLastCycleNumber)
                            {
                                result = m_wellResult.DRValues[plateIndex, wellNo, pathNo].Data[m_analysisLastCycleNumber];
                            }

                            break;

                        case AnalysisTerm.RnLastFluoroscence:
                            if (m_wellResult.RnValues != null &&
                                m_wellResult.RnValues.HasData &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length > 0 &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length > m_analysisLastCycleNumber)
                            {
                                result = m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data[m_analysisLastCycleNumber];
                            }

                            break;

                        case AnalysisTerm.dRnLastFluoroscence:
                            if (m_wellResult.DRnValues != null &&
                                m_wellResult.DRnValues.HasData &&
                                m_wellResult.DRnValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.DRnValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.DRnValues[plateIndex, wellNo, pathNo].Data.Length > 0 &&
                                m_wellResult.DRnValues[plateIndex, wellNo, pathNo].Data.Length > m_analysisLastCycleNumber)
                            {
                                result = m_wellResult.DRnValues[plateIndex, wellNo, pathNo].Data[m_analysisLastCycleNumber];
                            }

                            break;

                        // Ratio of the analysis-cycle reading to the first reading; e.g. 8400 over
                        // 1200 gives 7.
                        case AnalysisTerm.RLastByRFirstFluoroscence:
                            if (m_wellResult.RValues != null &&
                                m_wellResult.RValues.HasData &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > 0 &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > m_analysisLastCycleNumber)
                            {
                                double firstRData = m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[0];
                                double resultRData = m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[m_analysisLastCycleNumber];
                                // Double division: a first reading of 0 yields infinity or NaN
                                // rather than throwing.
                                result = resultRData / firstRData;
                            }

                            break;
                    }

                    break;

                // End-point reads depend only on reading order, not on the cycle index.
                case ProtocolType.EndPoint:                    
                    switch (term)
                    {
                        case AnalysisTerm.RPre:
                            if (m_wellResult.RValues != null &&
                                m_wellResult.RValues.HasData &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > 0)
                            {
                                result = m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[0];
                            }

                            break;

                        // The post read requires at least two readings; with exactly two it is
                        // Data[1].
                        case AnalysisTerm.RPost:
                            if (m_wellResult.RValues != null &&
                                m_wellResult.RValues.HasData &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > 1)
                            {
                                result = m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length - 1];
                            }

                            break;

                        case AnalysisTerm.RnPre:
                            if (m_wellResult.RnValues != null &&
                                m_wellResult.RnValues.HasData &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length > 0)
                            {
                                result = m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data[0];
                            }

                            break;

                        case AnalysisTerm.RnPost:
                            if (m_wellResult.RnValues != null &&
                                m_wellResult.RnValues.HasData &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length > 1)
                            {
                                result = m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data[m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length - 1];
                            }

                            break;

                        case AnalysisTerm.RPostMinusRPre:
                            if (m_wellResult.RValues != null &&
                                m_wellResult.RValues.HasData &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > 1)
                            {
                                result =
                                    m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length - 1] -
                                        m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[0];
                            }

                            break;

                        case AnalysisTerm.RnPostMinusRnPre:
                            if (m_wellResult.RnValues != null &&
                                m_wellResult.RnValues.HasData &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length > 1)
                            {
                                result =
                                    m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data[m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data.Length - 1] -
                                        m_wellResult.RnValues[plateIndex, wellNo, pathNo].Data[0];
                            }

                            break;

                        case AnalysisTerm.RPostByRPre:
                            if (m_wellResult.RValues != null &&
                                m_wellResult.RValues.HasData &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo] != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data != null &&
                                m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length > 1)
                            {
                                // The post read divided by Data[0]. If Data[0] is zero, double division
                                // yields infinity or NaN, not an exception.
                                result =
                                    m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[m_wellResult.RValues[plateIndex, wellNo, pathNo].Data.Length - 1] /
                                        m_wellResult.RValues[plateIndex, wellNo, pathNo].Data[0];
                            }

                            break;
                    }

                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Get the well with matching well name or allele
        /// </summary>
        /// <param name="plateIndex">plateIndex parameter</param>
        /// <param name="wellName">wellName param</param>
        /// <param name="alleleDye">alleleDye this param</param>
        /// <returns>the matching well index, or -1</returns>
        private int GetWellForAllele(int plateIndex, string wellName, string alleleDye)
        {
            int response = -1;
            List<int> wells = this.GetDyeWellsByName(plateIndex, wellName, alleleDye);

            // No same-named well carries the dye: the result stays -1.
            if (wells.Count > 0)
            {
                if (wells.Count == 1)
                {
                    response = wells[0];
                }
                else 
                {
                    // Without replicate grouping, several same-named matches are ambiguous and
                    // give -1.
                    if (m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
                    {
                        // Check for replicate 
                        IPlateProtocolModel plateProtocol =
                                m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

                        List<int> replicateIndex = new List<int>();

                        foreach (int w in wells)
                        {
                            if (!replicateIndex.Contains(plateProtocol[w].ReplicateIndex))
                            {
                                replicateIndex.Add(plateProtocol[w].ReplicateIndex);
                            }
                        }

                        // One shared group means the matches are replicates of one sample, so the
                        // first stands for all of them.
                        if (replicateIndex.Count == 1)
                        {
                            response = wells[0];
                        }
                    }                    
                }
            }

            return response;
        }

        /// <summary>
        /// Get the index of the well with assigned dye.
        /// </summary>
        /// <param name="plateIndex">plateindex parameter</param>
        /// <param name="wellIndex">wellIndex parameter</param>
        /// <param name="dyeName">dyename parameter</param>
        /// <returns>the corresponding index</returns>
        private int GetDyeIndex(int plateIndex, int wellIndex, string dyeName)
        {
            int response = -1;

            IPlateProtocolModel plateProtocol =
                m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

            // Bounded by the well's own ElementCount, whereas the other loops use the protocol's
            // OpticalPathCount.
            for (int index = 0; index < plateProtocol[wellIndex].ElementCount; index++)
            {
                if (plateProtocol[wellIndex][index].AssignedDyeName == dyeName)
                {
                    response = index;
                }
            }

            return response;
        }

        /// <summary>
        /// Selected, typed wells with the given name that carry the dye on some element; the list
        /// follows well order.
        /// </summary>
        private List<int> GetDyeWellsByName(int plateIndex, string wellName, string alleleDye)
        {
            List<int> response = new List<int>();

            IPlateProtocolModel plateProtocol =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
            IPlateSetupScreenModel setupScreen =
                    m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel;

            for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
            {
                // Name equality is exact, so wells with differing names are never paired.
                if (setupScreen.ShallowPlateSelection.IsSelected(wellIndex) &&
                    plateProtocol[wellIndex].WellType != null && 
                    plateProtocol[wellIndex].WellName == wellName)
                {
                    if (this.GetDyeIndex(plateIndex, wellIndex, alleleDye) != -1)
                    {
                        response.Add(wellIndex);
                    }
                }
            }

            return response;
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Detaches every handler that the constructor attached, so the models stop calling into
        /// this object and no longer hold it through their event delegates.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dipose Method 
        protected virtual void Dispose(bool disposing)
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            if (disposing)
            {
                if (m_thresholdResult != null)
                {
                    // Deattach the event
                    m_thresholdResult.AnalysisResultChanged -=
                            new EventHandler<AnalysisResultEventArgs>(this.ThresholdResult_AnalysisResultChanged);
                }

                if (m_wellResult != null)
                {
                    // Deattach the event
                    m_wellResult.AnalysisResultChanged -=
                            new EventHandler<AnalysisResultEventArgs>(this.WellResult_AnalysisResultChanged);
                    // Only the well result reference is cleared here; the threshold result and
                    // model references remain.
                    m_wellResult = null;
                }

                // Per-plate handlers are detached for the plates present at the time of disposal.
                for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                {
                    if (m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings != null)
                    {
                        m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleAssociationChanged -= this.AlleleDiscriminationAnalysisSettings_AlleleAssociationChanged;
                    }

                    m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.InstrumentDataChanged -= this.InstrumentDataChanged;
                    m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
                    m_multiPlateRunScreenSetModel[plateIndex].PlateRunInstrumentData.InstrumentDataStructureChanged -= PlateRunInstrumentData_InstrumentDataStructureChanged;
                    m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.ConfidenceLevelChanged -= this.ConfidenceLevelChanged;
                }

                if (m_multiPlateRunScreenSetModel != null)
                {
                    m_multiPlateRunScreenSetModel.PlateAdded -= new EventHandler(this.MultiPlateRunScreenSetModel_PlateAdded);
                    m_multiPlateRunScreenSetModel.PlateRemoved -= new EventHandler(this.MultiPlateRunScreenSetModel_PlateRemoved);
                    if (m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                    {
                        // Deattach the event
                        m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -=
                                new EventHandler<FilterChangedEventArgs>(this.FilterModel_OnFilterChange);
                    }
                }

                if (m_termSettings != null)
                {
                    m_termSettings.PropertyChanged -= this.TermSettings_PropertyChanged;
                }

                // Dropping the delegate releases every subscriber to this result at once.
                this.AnalysisResultChanged = null;                
                m_termSettings = null;
            }
        }

        #endregion

        #region IAnalysisErrorHandler Members

        /// <summary>
        /// Receives analysis errors; only P-value and scatter-plot errors are stored, and other
        /// types are ignored here.
        /// </summary>
        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            // The errors go into the plate analysis error map keyed by error type, and a
            // WellPathErrorList is created on first use.
            if (e.ErrorType == ErrorType.PValueError || e.ErrorType == ErrorType.ScatterPlotError)
            {
                Dictionary<ErrorType, IErrorList> dyeErrors = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisErrors;
                if (!dyeErrors.ContainsKey(e.ErrorType))
                {
                    dyeErrors.Add(e.ErrorType, new WellPathErrorList());
                }

                IErrorList errorList = dyeErrors[e.ErrorType];
                // The parameters are the WellPathErrorParam values set before each report, naming
                // the plate, well and path.
                errorList.Add(e.Parameters, e.Error);
            }
        }

        #endregion
    }
}
