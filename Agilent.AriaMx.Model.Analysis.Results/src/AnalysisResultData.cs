/*
 * Holds standard-curve result records and builds the per-replicate Ct and quantity summaries that
 * text reports read. TextReportAnalysisResults subscribes at construction to several change events
 * on every plate, and to the threshold result it is given. Each of those events reruns
 * ComputeAnalysisResult. That method reads threshold cycles and standard-curve quantities from the
 * shared multi-plate analysis model and groups them by plate, replicate number and optical path
 * into two collections. The Get methods read those collections, rebuilding first when asked for a
 * different threshold term, and Dispose removes the subscriptions and drops the collections.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.Generic;
using System.Windows;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// One standard-curve point. ThresholdType accepts only dRn or dR and asserts on any other term.
    /// </summary>
    public class StandardCurveData : AnalysisResultDataWithDye
    {
        /// <summary>
        /// Starts as dRn, so a new point reports dRn until the setter is called with dR.
        /// </summary>
        private AnalysisTerm m_thresholdType = AnalysisTerm.dRn;
        public AnalysisTerm ThresholdType
        {
            get
            {
                return m_thresholdType;
            }

            set
            {
                AssertOps.IsTrue(value == AnalysisTerm.dRn || value == AnalysisTerm.dR);
                m_thresholdType = value;
            }
        }

        public IWellType WellType { get; set; }
        public Point Value { get; set; }
        public int Replicate { get; set; }
    }

    public class StandardCurveResultData
    {
        public double Slope { get; set; }
        public double Intercept { get; set; }
        public double Efficiency { get; set; }
        public double Rsq { get; set; }
    }

    public class StandardCurveResults : ResultDataBase
    {
        /// <summary>
        /// The threshold type must be dRn or dR, and the plate index must be zero or greater. The
        /// target name is stored as AssignedDyeName.
        /// </summary>
        public StandardCurveResults(
                  AnalysisTerm thresholdType,
                  int plateIndex,
                  string targetName,
                  StandardCurveResultData resultData)
        {
            AssertOps.IsTrue(
                        thresholdType == AnalysisTerm.dRn ||
                        thresholdType == AnalysisTerm.dR);

            AssertOps.IsTrue(plateIndex >= 0);
            ThresholdType = thresholdType;
            PlateIndex = plateIndex;
            AssignedDyeName = targetName;
            ResultData = resultData;
        }

        /// <summary>
        /// The setters of this and the next two properties are private, so the constructor is the
        /// only place in this class that sets them, and its assertions govern the stored values.
        /// </summary>
        public AnalysisTerm ThresholdType
        {
            get;
            private set;
        }

        public string AssignedDyeName
        {
            get;
            private set;
        }

        public StandardCurveResultData ResultData
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Plain carrier of a replicate's Ct mean and standard deviation for one dye; nothing here
    /// checks or derives the values.
    /// </summary>
    public class StandardDeviationCtAverageInfo : ResultDataBase
    {
        public int ReplicateNumber { get; set; }
        public int DyeIndex { get; set; }
        public double StdDeviation { get; set; }
        public double CtAverage { get; set; }
    }

    /// <summary>
    /// Caches Ct and quantity values for text reports, keyed by plate index, replicate number and
    /// optical-path index, and raises AnalysisResultChanged after each full rebuild.
    /// </summary>
    public class TextReportAnalysisResults : IAnalysisResult, IDisposable
    {
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        #region Fields
        /// <summary>
        /// Filled only when the plate analysis holds a standard-curve result, and only for wells
        /// whose Ct is not NaN.
        /// </summary>
        private TextReportDataCollection m_quantityMap = null;
        /// <summary>
        /// Holds either the threshold cycle plus one, or the requested cycle count of the
        /// amplification segment when that cycle is NaN.
        /// </summary>
        private TextReportDataCollection m_ctMap = null;
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        /// <summary>
        /// The term used by the last rebuild. It starts from the analysis model's ThresholdTerm,
        /// and the Get methods replace it when a caller passes another term.
        /// </summary>
        private AnalysisTerm m_termSettings;
        #endregion

        #region Constructors
        /// <summary>
        /// Nothing is computed here, so both collections stay empty until a subscribed event fires
        /// or a Get method is called with a term other than the starting one.
        /// </summary>
        public TextReportAnalysisResults(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
                                         ThresholdAnalysisResult thresholdResult)
        {
            m_multiPlateRunScreenSetModel = multiPlateRunScreenSetModel;
            m_termSettings = multiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;

            foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in m_multiPlateRunScreenSetModel)
            {
                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += ReplicateUsageChanged;
                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AdaptiveBaselineCorrectionCycleChanged += ReplicateUsageChanged;

                singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged +=
                                       new PropertyChangedEventHandler(PlateProtocol_PropertyChanged);

                // HRM plates are not subscribed to threshold-setting changes; Dispose applies the
                // same test when unsubscribing.
                if (singlePlateRunScreenSetModel.CurrentProtocolType != ProtocolType.HRM)
                {
                    singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ThresholdAnalysisSettingChanged += AnalysisCriteria_ThresholdAnalysisCriteriaChanged;
                }
            }

            // A null threshold result is accepted and simply leaves that event unsubscribed.
            if (thresholdResult != null)
            {
                thresholdResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(ThresholdResult_AnalysisResultChanged);
            }

            this.AnalysisType = AnalysisResultType.TextReportAnalysisResult;

            m_quantityMap = new TextReportDataCollection();
            m_ctMap = new TextReportDataCollection();
        }
        #endregion
      
        #region Properties
        /// <summary>
        /// True only when the model is set and every plate reports instrument data. An empty plate
        /// collection also gives true. After Dispose the model is null, so this returns false.
        /// </summary>
        public bool HasData
        {
            get
            {
                bool hasData = false;
                if (m_multiPlateRunScreenSetModel != null)
                {
                    hasData = true;
                    foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in m_multiPlateRunScreenSetModel)
                    {
                        if (!singlePlateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                        {
                            hasData = false;
                            break;
                        }
                    }
                }
                return hasData;
            }
        }

        public AnalysisResultType AnalysisType
        {
            get;
            private set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// A term that differs from the cached one triggers a full rebuild, which also raises
        /// AnalysisResultChanged, before the lookup. Values stored under the same plate, replicate
        /// and path are averaged.
        /// </summary>
        public double GetQuantityAverage(int plateIndex, int replicateSymbol, int pathIndex, AnalysisTerm term)
        {
            if (term != m_termSettings)
            {
                m_termSettings = term;
                ComputeAnalysisResult();
            }

            // The collection's indexer yields null for a key with no values, for example a
            // filtered plate or an unassigned replicate, and the method then returns NaN.
            TextReportAnalysisData data = m_quantityMap[plateIndex, replicateSymbol, pathIndex];
            if (data != null)
            {
                return data.Data.GetMean();
            }

            return double.NaN;
        }

        /// <summary>
        /// Same lookup and term handling as GetQuantityAverage, but returns the sample standard
        /// deviation of the pooled quantities.
        /// </summary>
        public double GetQuantityStandardDeviation(int plateIndex, int replicateSymbol, int pathIndex, AnalysisTerm term)
        {
            if (term != m_termSettings)
            {
                m_termSettings = term;
                ComputeAnalysisResult();
            }

            TextReportAnalysisData data = m_quantityMap[plateIndex, replicateSymbol, pathIndex];
            if (data != null)
            {
                return data.Data.GetSampleStandardDeviation();
            }

            return double.NaN;
        }

        public double GetCtAverage(int plateIndex, int replicateSymbol, int pathIndex, AnalysisTerm term)
        {
            if (term != m_termSettings)
            {
                m_termSettings = term;
                ComputeAnalysisResult();
            }

            TextReportAnalysisData data = m_ctMap[plateIndex, replicateSymbol, pathIndex];
            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];
            int segId = model.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
            // Returns NaN when the amplification segment number is negative or past the protocol's
            // last element, even if Ct values exist for the key.
            if ((segId >= 0) && (model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount > segId))
            {
                int numOfCyclesRequested = model.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segId].NumberOfCyclesRequested;
                if (data != null)
                {
                    // Example: 40 cycles requested and stored values 22.5, 23.5 and 40 give the
                    // mean of 22.5 and 23.5, which is 23.0. The comparison is exact, so a real Ct
                    // of exactly 40 is also dropped.
                    if (data.Data.Data.Contains(numOfCyclesRequested))
                    {
                        IDataDoubleVector dd = new DataDoubleVector();
                        foreach (double d in data.Data)
                        {
                            if (d != numOfCyclesRequested)
                            {
                                dd.Add(d);
                            }
                        }
                        return dd.GetMean();
                    }
                    else
                    {
                        return data.Data.GetMean();
                    }
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Mirrors GetCtAverage step for step, with the same exclusion of the requested cycle
        /// count, but returns the sample standard deviation.
        /// </summary>
        public double GetCtStandardDeviation(int plateIndex, int replicateSymbol, int pathIndex, AnalysisTerm term)
        {
            if (term != m_termSettings)
            {
                m_termSettings = term;
                ComputeAnalysisResult();
            }

            TextReportAnalysisData data = m_ctMap[plateIndex, replicateSymbol, pathIndex];
            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];
            int segId = model.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
            if ((segId >= 0) && (model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount > segId))
            {
                int numOfCyclesRequested = model.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segId].NumberOfCyclesRequested;
                if (data != null)
                {
                    if (data.Data.Data.Contains(numOfCyclesRequested))
                    {
                        IDataDoubleVector dd = new DataDoubleVector();
                        foreach (double d in data.Data)
                        {
                            if (d != numOfCyclesRequested)
                            {
                                dd.Add(d);
                            }
                        }
                        return dd.GetSampleStandardDeviation();
                    }
                    else
                    {
                        return data.Data.GetSampleStandardDeviation();
                    }
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Nothing is cleared here; the cached collections keep their contents until the next
        /// ComputeAnalysisResult.
        /// </summary>
        public void ResetAnalysisResultData()
        {
            // Do nothing
        }

        /// <summary>
        /// Rebuilds both collections from scratch on each call. For every unfiltered plate, every
        /// well with a replicate index, and every optical path, it reads that well's threshold
        /// cycle for the cached term. Values go into m_ctMap, and into m_quantityMap when a
        /// standard-curve result exists.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            // Returning early leaves the previous contents in place and raises no event.
            if (!HasData)
            {
                return;
            }

            m_quantityMap.Clear();
            m_ctMap.Clear();

            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                // Filtered plates contribute no keys, so lookups for them return NaN.
                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                {
                    IPlateProtocolModel plateProtocolModel = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                    AnalysisSettings analysisCriteria = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;
                    for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
                    {
                        // Wells with replicate index -1 are skipped. Wells that share an index are
                        // pooled under one key, which is what the mean and deviation are computed
                        // over.
                        int wellNumber = plateProtocolModel[wellIndex].ReplicateIndex;
                        if (wellNumber != -1)
                        {
                            for (int pathIndex = 0; pathIndex < plateProtocolModel[wellIndex].OpticalPathList.OpticalPathCount; pathIndex++)
                            {
                                // This is the multi-plate model's analysis, the same object on
                                // every iteration. Without a threshold result in it, or without
                                // the cached term in that result, nothing is added.
                                AnalysisScreenModel thresholdAnalysisCriteria = m_multiPlateRunScreenSetModel.AnalysisModel;
                                if (thresholdAnalysisCriteria != null && thresholdAnalysisCriteria.PlateAnalysis != null && thresholdAnalysisCriteria.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                                {
                                    double quantity = 0;
                                    double analysisResult = 0;
                                    ThresholdAnalysisResult thresholdResult = thresholdAnalysisCriteria.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;
                                    if (thresholdResult.ThresholdCycleResults.ContainsKey(m_termSettings))
                                    {
                                        // Each plate's own replicate setting chooses between the
                                        // individual and the combined threshold-cycle results.
                                        if (analysisCriteria.AnalysisCriteria.UseReplicates)
                                        {
                                            // Adds one to the stored cycle value, so a stored 21.5
                                            // becomes 22.5. A NaN stays NaN and is handled below.
                                            analysisResult = thresholdResult.ThresholdCycleIndividualResults[m_termSettings][plateIndex, wellIndex, pathIndex] + 1;
                                        }
                                        else
                                        {
                                            analysisResult = thresholdResult.ThresholdCycleResults[m_termSettings][plateIndex, wellIndex, pathIndex] + 1;
                                        }

                                        // Becomes true whenever the dictionary has a
                                        // standard-curve entry. If the cast yields null, quantity
                                        // keeps its initial 0 and that 0 is still added.
                                        bool isQuantCalc = false;
                                        if (thresholdAnalysisCriteria.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                                        {
                                            isQuantCalc = true;

                                            StandardCurveAnalysisResult standardCurveResult =
                                                thresholdAnalysisCriteria.PlateAnalysis.
                                                AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult]
                                                as StandardCurveAnalysisResult;

                                            if (standardCurveResult != null && !double.IsNaN(analysisResult))
                                            {
                                                // Standard wells report their entered initial
                                                // quantity rather than a value read back from the
                                                // curve.
                                                if (plateProtocolModel[wellIndex].WellType != null &&
                                                         plateProtocolModel[wellIndex].WellType.Equals(QpcrWellType.STANDARD))
                                                {
                                                    quantity = plateProtocolModel[wellIndex][pathIndex].InitialQuantity;
                                                }
                                                else
                                                {
                                                    // The curve lookup uses the cached m_termSettings,
                                                    // the same term as the Ct values.
                                                    quantity = standardCurveResult.GetQuantity(AnalysisMode.QuantificationWithoutDummy,
                                                                                               plateProtocolModel[wellIndex].WellType,
                                                                                               m_termSettings,
                                                                                               plateIndex, wellIndex,
                                                                                               plateProtocolModel[wellIndex][pathIndex].AssignedDyeName);
                                                }
                                            }
                                        }

                                        if (!double.IsNaN(analysisResult))
                                        {
                                            m_ctMap.Add(plateIndex, wellNumber, pathIndex, analysisResult);
                                            if (isQuantCalc)
                                            {
                                                m_quantityMap.Add(plateIndex, wellNumber, pathIndex, quantity);
                                            }
                                        }
                                        else
                                        {
                                            // Example: if the amplification segment requests 40
                                            // cycles, a well with no Ct is stored as 40. The Ct
                                            // getters later exclude that value. If the segment
                                            // number is invalid, nothing is stored for the well.
                                            SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[plateIndex];
                                            int segId = model.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
                                            if ((segId >= 0) && (model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount > segId))
                                            {
                                                analysisResult = model.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segId].NumberOfCyclesRequested;
                                                m_ctMap.Add(plateIndex, wellNumber, pathIndex, analysisResult);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The event carries the ThresholdAnalysisResult type. It is raised after every
            // completed rebuild, including one triggered from a Get method.
            AnalysisResultEventArgs e = new AnalysisResultEventArgs(AnalysisResultType.ThresholdAnalysisResult);
            OnAnalysisResultChanged(e);
        }

        protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
        {
            if (AnalysisResultChanged != null)
            {
                AnalysisResultChanged(this, e);
            }
        }

        /// <summary>
        /// Removes the same handlers the constructor added, then nulls the collections and the
        /// model. After this, HasData is false and any later rebuild request returns at once.
        /// </summary>
        public void Dispose()
        {
            if (m_multiPlateRunScreenSetModel != null)
            {
                foreach (SinglePlateRunScreenSetModel singlePlateRunScreenSetModel in m_multiPlateRunScreenSetModel)
                {
                    singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= ReplicateUsageChanged;
                    singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AdaptiveBaselineCorrectionCycleChanged -= ReplicateUsageChanged;

                    // Removal with a newly created delegate works because delegates compare equal
                    // by target and method.
                    singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged -=
                         new PropertyChangedEventHandler(PlateProtocol_PropertyChanged);

                    if (singlePlateRunScreenSetModel.CurrentProtocolType != ProtocolType.HRM)
                    {
                        singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ThresholdAnalysisSettingChanged -= AnalysisCriteria_ThresholdAnalysisCriteriaChanged;
                    }
                }
                // The threshold result is looked up again in the analysis model's result
                // dictionary rather than taken from the constructor argument. It is unsubscribed
                // only when that dictionary entry exists.
                if ((m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null) &&
                      (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null) &&
                      m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    ThresholdAnalysisResult result =
                       (ThresholdAnalysisResult)m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[
                                                                                               AnalysisResultType.ThresholdAnalysisResult];
                    if (result != null)
                    {
                        result.AnalysisResultChanged -= ThresholdResult_AnalysisResultChanged;
                    }
                }
            }

            m_quantityMap.Clear();
            m_quantityMap = null;
            m_ctMap.Clear();
            m_ctMap = null;
            m_multiPlateRunScreenSetModel = null;
        }
        #endregion

        #region Events subscription handlers
        /// <summary>
        /// Each of these handlers rebuilds synchronously on whichever thread raised the event, and
        /// AnalysisResultChanged is raised before the handler returns.
        /// </summary>
        void AnalysisCriteria_ThresholdAnalysisCriteriaChanged(object sender, EventArgs e)
        {
            ComputeAnalysisResult();
        }

        void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            ComputeAnalysisResult();
        }

        private void ReplicateUsageChanged(object sender, EventArgs e)
        {
            ComputeAnalysisResult();
        }

        void PlateProtocol_PropertyChanged(object sender, EventArgs e)
        {
            ComputeAnalysisResult();
        }

        #endregion
    }

    /// <summary>
    /// Error parameter that passes the plate index to the base class and carries the threshold term
    /// and dye name for the failing check.
    /// </summary>
    public class ThersholdFluroscenceErrorParam : ErrorParam
    {
        public ThersholdFluroscenceErrorParam(int plateIndex, AnalysisTerm rType, string dye)
            : base(plateIndex)
        {
            RType = rType;
            Dye = dye;
        }
        public AnalysisTerm RType { get; set; }
        public string Dye { get; set; }
    }
}
