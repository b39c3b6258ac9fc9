/*
 * Turns upstream analysis output into a Called or NotCalled verdict for each analysis term, plate,
 * well and optical path, and stores the verdicts in FinalCallResults. For allele discrimination
 * protocols the verdict comes from the scatter plot result; for all other protocols it compares
 * each threshold cycle with the last cycle of the plate's amplification segment. The instance
 * subscribes to change events of its threshold and scatter plot sources, so any upstream change
 * reruns ComputeAnalysisResult, which raises AnalysisResultChanged when done. OnErrorOccured files
 * final call errors into the plate analysis error dictionary, and Dispose detaches every
 * subscription.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <inheritdoc/>
    public class FinalCallAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
    {
        #region PrivateMembers

        /// <summary>
        /// Source of threshold cycles for non allele discrimination protocols; Dispose sets it to
        /// null after unsubscribing.
        /// </summary>
        private ThresholdAnalysisResult m_thresholdResult;
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        /// <summary>
        /// Holds one entry per plate index: the zero-based last cycle of the amplification segment,
        /// or 0 when the plate has no such segment.
        /// </summary>
        private List<int> m_lastCycleNumber = new List<int>();

        private ScatterPlotAnalysisResult m_scatterPlotAnalysisResult;
        #endregion

        #region IAnalysisResult Members

        /// Event which will be raised when the analysis result has been generated.
        ///
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        #endregion

        #region Constructor
        /// <summary>
        /// Leaves the scatter plot result null, so allele discrimination verdicts stay NotCalled
        /// until the ScatterPlotAnalysisResult property is set.
        /// </summary>
        public FinalCallAnalysisResult(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, ThresholdAnalysisResult thresholdAnalysisResult)
            : this(thresholdAnalysisResult, null, multiPlateRunScreenSetModel)
        {
        }

        /// <summary>
        /// The model must be assigned before UpdateLastCycleNumber, because that method reads plate
        /// data from it; a null threshold result only skips the subscription.
        /// </summary>
        public FinalCallAnalysisResult(ThresholdAnalysisResult thresholdAnalysisResult, ScatterPlotAnalysisResult scatterPlotAnalysisResult, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            this.m_thresholdResult = thresholdAnalysisResult;
            this.m_multiPlateRunScreenSetModel = multiPlateRunScreenSetModel;
            UpdateLastCycleNumber();
            FinalCallResults = new Dictionary<AnalysisTerm, PlateDataSet<FinalCallResult>>();
            if (m_thresholdResult != null)
                m_thresholdResult.AnalysisResultChanged += ThresholdResult_AnalysisResultChanged;

            // Goes through the property setter so the scatter plot change event is subscribed as
            // well.
            ScatterPlotAnalysisResult = scatterPlotAnalysisResult;
            AnalysisType = AnalysisResultType.FinalCallAnalysisResult;
        }
        #endregion

        #region Public Properties

        public ScatterPlotAnalysisResult ScatterPlotAnalysisResult
        {
            get { return m_scatterPlotAnalysisResult; }
            // Detaching from the old instance first means a replaced result no longer triggers
            // recomputation, and assigning the same instance again still leaves one subscription.
            set
            {
                if (m_scatterPlotAnalysisResult != null)
                {
                    m_scatterPlotAnalysisResult.AnalysisResultChanged -= ScatterPlotResult_AnalysisResultChanged;
                }
                m_scatterPlotAnalysisResult = value;
                if (m_scatterPlotAnalysisResult != null)
                {
                    m_scatterPlotAnalysisResult.AnalysisResultChanged += ScatterPlotResult_AnalysisResultChanged;
                }
            }
        }

        /// <summary>
        /// The final call results calculated for each well and optical path.
        /// </summary>
        public Dictionary<AnalysisTerm, PlateDataSet<FinalCallResult>> FinalCallResults { get; private set; }
        public bool HasData { get; private set; }
        public AnalysisResultType AnalysisType { get; private set; }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Updating the last cycle number
        /// </summary>
        private void UpdateLastCycleNumber()
        {
            // Clearing first keeps list indices in step with plate indices when the method runs
            // again.
            m_lastCycleNumber.Clear();
            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                int ampSegmentNumber = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
                // With -1 the plate gets 0, so the comparison thresholdCycle < 0 fails for any
                // positive threshold cycle and the call stays NotCalled.
                if (ampSegmentNumber != -1)
                {
                    // Converts the requested count to a zero-based cycle; 40 requested cycles give
                    // 39.
                    m_lastCycleNumber.Add(m_multiPlateRunScreenSetModel[plateIndex].ThermalProfileSetupScreenModel.ThermalProfileProtocol[ampSegmentNumber].NumberOfCyclesRequested - 1);
                }
                else
                {
                    m_lastCycleNumber.Add(0);
                }
            }
        }
        #endregion

        #region IAnalysisResult Members

        /// <summary>
        /// Does nothing for the final call analysis results.
        /// </summary>
        public void ResetAnalysisResultData()
        {
            // Nothing is cleared, so FinalCallResults keeps its entries between computations.
            return;
        }

        /// <summary>
        /// Computes the final call analysis results and notifies the observers about result updation.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            try
            {
                ErrorManager.StartLogging(this);
                // Rebuilt on every run so the cut-off follows the current thermal profile
                // settings.
                UpdateLastCycleNumber();


                int plateIndex;
                IPlateProtocolModel plateProtocol;
                int wellIndex,i;

                // The first plate's protocol chooses the term collection for all plates, so the
                // model needs at least one plate.
                ProtocolType protocolType = m_multiPlateRunScreenSetModel[0].CurrentProtocolType;

                var analysisTermList = AnalysisTermSettings.ThresholdTermsCollection;
                if (protocolType.Equals(ProtocolType.AlleleDiscriminationPlateRead))
                {

                    analysisTermList = AnalysisTermSettings.AlleleDiscriminationPlateReadCollection;
                }
                else if (protocolType.Equals(ProtocolType.AlleleDiscriminationRealTime) || protocolType.Equals(ProtocolType.AlleleDiscriminationRealTimeGeneric))
                {
                    analysisTermList = AnalysisTermSettings.AlleleDiscriminationRealTimeCollection;
                }


                foreach (AnalysisTerm thresholdFluorescenceType in analysisTermList)
                {
                    for (plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                    {
                        // Entries for filtered plates are not touched and keep whatever an earlier
                        // run stored.
                        if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                            continue;

                        plateProtocol = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                        for (wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
                        {
                            for (i = 0; i < plateProtocol.OpticalPathCount; i++)
                            {
                                // Setting the error context before each call ties any error
                                // reported during GetFinalCallResult to this plate, well and path.
                                ErrorManager.SetErrorParameters(ErrorType.FinalCallError, new WellPathErrorParam(plateIndex, wellIndex,i));

                                // A term's PlateDataSet is created the first time that term is met
                                // and reused on later runs.
                                if (!FinalCallResults.ContainsKey(thresholdFluorescenceType))
                                {
                                    FinalCallResults.Add(thresholdFluorescenceType, new PlateDataSet<FinalCallResult>());
                                }

                                FinalCallResults[thresholdFluorescenceType][plateIndex, wellIndex,i] = GetFinalCallResult(thresholdFluorescenceType, plateIndex,
                                                                                                   wellIndex, i);
                            
                            }
                        }
                    }
                }

                AnalysisResultEventArgs analysisResultEventArgs = new AnalysisResultEventArgs(AnalysisResultType.FinalCallAnalysisResult);
                // Raised only after every term, plate, well and path has been processed; an
                // exception skips the event, but the finally block still stops logging.
                OnAnalysisResultChanged(analysisResultEventArgs);
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
        {
            if (AnalysisResultChanged != null)
            {
                AnalysisResultChanged(this, e);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Gets the final call for the given analysis term, plate, well and optical path.
        /// </summary>
        private FinalCallResult GetFinalCallResult(AnalysisTerm thresholdFluorescenceType, int plateIndex, int wellIndex, int pathIndex)
        {
            // The default holds whenever no rule below gives Called.
            var result = FinalCallResult.NotCalled;
            double thresholdCycle = 0.0;

            ProtocolType protocolType = m_multiPlateRunScreenSetModel[0].CurrentProtocolType;

            // This must match the protocol test in ComputeAnalysisResult so that each term is read
            // from the source that holds it.
            if (protocolType.Equals(ProtocolType.AlleleDiscriminationPlateRead) || protocolType.Equals(ProtocolType.AlleleDiscriminationRealTime)
                || protocolType.Equals(ProtocolType.AlleleDiscriminationRealTimeGeneric))
            {
                // With no scatter plot result attached, the verdict stays NotCalled.
                if (m_scatterPlotAnalysisResult != null) result = m_scatterPlotAnalysisResult.GetFinalCallResult(thresholdFluorescenceType, plateIndex, wellIndex, pathIndex);
            }
            else
            {
                // Needs a threshold result that has an entry for this term.
                thresholdCycle = m_thresholdResult.ThresholdCycleResults[thresholdFluorescenceType][plateIndex, wellIndex,pathIndex];
                // With a last cycle of 39, a threshold cycle of 25.3 gives Called, while 0.0 (no
                // crossing) or 39.2 give NotCalled.
                if (thresholdCycle != 0.0 && thresholdCycle < m_lastCycleNumber[plateIndex])
                {
                    result = FinalCallResult.Called;
                }
            }
            return result;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done all the cleanup, so finalization is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is false nothing is released, because the method only detaches managed
        /// event handlers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_thresholdResult != null)
                {
                    m_thresholdResult.AnalysisResultChanged -= ThresholdResult_AnalysisResultChanged;
                    m_thresholdResult = null;
                }
                if (m_scatterPlotAnalysisResult != null)
                {
                    m_scatterPlotAnalysisResult.AnalysisResultChanged -= ScatterPlotResult_AnalysisResultChanged;
                }

                // Dropping all subscribers releases listeners that would otherwise stay referenced
                // through this event.
                AnalysisResultChanged = null;
            }
        }
        #endregion

        #region IAnalysisErrorHandler Members

        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            // Any error type other than FinalCallError is ignored here.
            if (e.ErrorType == ErrorType.FinalCallError)
            {
                Dictionary<ErrorType, IErrorList> errorDict = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisErrors;
                if (!errorDict.ContainsKey(e.ErrorType))
                {
                    // The list is created on first use as a WellPathErrorList, matching the
                    // WellPathErrorParam set during computation.
                    errorDict.Add(e.ErrorType, new WellPathErrorList());
                }
                IErrorList errorList = errorDict[e.ErrorType];
                errorList.Add(e.Parameters, e.Error);
            }
        }

        #endregion

        #region Event Handlers

        void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // A new threshold result changes the threshold cycles, so every final call is computed
            // again.
            ComputeAnalysisResult();
        }

        void ScatterPlotResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // A new scatter plot result changes the allele discrimination calls, so the full
            // computation runs again.
            ComputeAnalysisResult();
        }
        #endregion
    }
}
