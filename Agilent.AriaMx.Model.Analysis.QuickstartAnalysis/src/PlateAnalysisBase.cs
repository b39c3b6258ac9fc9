/*
 * Holds the set of analysis results for a multi-plate run in one dictionary keyed by result type,
 * and relays their change notifications to listeners. The constructor builds a fixed chain in
 * which each result is fed by the one before: baseline correction, then well, then threshold, then
 * text report and final call. Subclasses then add optional groups such as standard curve, relative
 * quantity with error bars, scatter plot, or melt curve with difference plots, each built on
 * entries already in the dictionary. Every subscribed result's change event goes through one
 * handler, which raises AnalysisResultChanged with the matching dictionary entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Model.Analysis.QuickstartAnalysis
{
    /// <summary>
    /// Base class for different type of analysis.
    /// </summary>
    public abstract class PlateAnalysisBase : IPlateAnalysis
    {
        #region Event

        /// <summary>
        /// Raised once for each change event of a subscribed result, carrying that result as looked
        /// up in AnalysisResults.
        /// </summary>
        public event EventHandler<PlateAnalysisEventArgs> AnalysisResultChanged;

        #endregion

        #region Member Variables

        /// <summary>
        /// Run model shared with every result object built here; the constructor stores it before
        /// any result is created.
        /// </summary>
        protected MultiPlateRunScreenSetModel m_multiPlateRunModel = null;

        /// <summary>
        /// Melt curve analysis result is separate from others because it queries all the plates
        /// to get the melt curve result. So it doesn't follow normal path.
        /// </summary>
        protected MeltCurveAnalysisResult m_meltResult = null;
        /// <summary>
        /// Built from m_meltResult and always created, added, removed and disposed together with
        /// it.
        /// </summary>
        protected DifferencePlotsResult m_diffPlotsResult = null;

        #endregion

        #region Public Methods

        /// <summary>
        /// Both dictionaries must exist before InitializeAnalysisResults adds to them. Subclass
        /// constructors run after this one, so their AddAnalysisResults calls find the threshold
        /// and well entries already present.
        /// </summary>
        public PlateAnalysisBase(MultiPlateRunScreenSetModel multiPlateRunModel)
        {
            m_multiPlateRunModel = multiPlateRunModel;
            this.AnalysisErrors = new Dictionary<ErrorType, IErrorList>();
            this.AnalysisResults = new Dictionary<AnalysisResultType, IAnalysisResult>();
            this.InitializeAnalysisResults();
        }

        /// <summary>
        /// Created empty by the constructor, and cleared and set to null on Dispose.
        /// </summary>
        public Dictionary<ErrorType, IErrorList> AnalysisErrors { get; private set; }

        /// <summary>
        /// Current results by type; groups are added and removed at run time, so entries come and
        /// go, and the property is null after Dispose.
        /// </summary>
        public IDictionary<AnalysisResultType, IAnalysisResult> AnalysisResults { get; private set; }

        
        /// <summary>
        /// Builds the core chain and registers four entries; the adaptive baseline result only
        /// feeds the well result and is neither stored nor subscribed.
        /// </summary>
        private void InitializeAnalysisResults()
        {
			// When the first plate is an HRM calibration plate nothing is added here, so
			// afterwards only the melt curve group can be added, since the other groups index the
			// threshold or well entry; with zero plates the chain is still built.
			if (m_multiPlateRunModel.PlateCount > 0 && (m_multiPlateRunModel[0].CurrentProtocolType == ProtocolType.HRMCalibrationPlate))
			{
				return;
			}

            // Construction order follows the data flow: each result takes the one it depends on,
            // so that one must exist first.
            AdaptiveBaselineCorrectionAnalysisResult adaptiveResult = new AdaptiveBaselineCorrectionAnalysisResult(m_multiPlateRunModel);
            WellAnalysisResult wellResult = new WellAnalysisResult(m_multiPlateRunModel, adaptiveResult);
            wellResult.AnalysisResultChanged += Result_AnalysisResultChanged;
            ThresholdAnalysisResult thresholdResult = new ThresholdAnalysisResult(m_multiPlateRunModel, wellResult);
            thresholdResult.AnalysisResultChanged += Result_AnalysisResultChanged;
            // The text report is not subscribed, so its changes are not relayed through
            // AnalysisResultChanged.
            TextReportAnalysisResults textReportResult = new TextReportAnalysisResults(m_multiPlateRunModel, thresholdResult);
            FinalCallAnalysisResult finalCallResult = new FinalCallAnalysisResult(m_multiPlateRunModel, thresholdResult);
            finalCallResult.AnalysisResultChanged += Result_AnalysisResultChanged;


            // Dictionary.Add throws on a duplicate key, which is why the group methods below check
            // ContainsKey first.
            this.AnalysisResults.Add(AnalysisResultType.WellAnalysisResult, wellResult);
            this.AnalysisResults.Add(AnalysisResultType.ThresholdAnalysisResult, thresholdResult);
            this.AnalysisResults.Add(AnalysisResultType.FinalCallAnalysisResult, finalCallResult);
            this.AnalysisResults.Add(AnalysisResultType.TextReportAnalysisResult, textReportResult);
        }

        /// <summary>
        /// Some results, we only keep one result (e.g. FinalCallAnalysis)
        /// </summary>
        protected virtual IAnalysisResult GetAnalysisResult(IAnalysisResult result, AnalysisResultType type)
        {
            // Checked before the key lookup, so a final call sender always yields the stored final
            // call entry, regardless of the type carried in the event args.
            if (result is FinalCallAnalysisResult) 
            {
                return AnalysisResults[AnalysisResultType.FinalCallAnalysisResult];
            }

            // Other senders are resolved by the type from the event args, not by the sender object
            // itself.
            if (this.AnalysisResults != null && this.AnalysisResults.ContainsKey(type)) 
            {
                return this.AnalysisResults[type];
            }

            // Null when the dictionary has no entry of that type; listeners then receive args
            // whose AnalysisResult is null.
            return null;
        }

        /// <summary>
        /// Every allele discrimination protocol gets the scatter plot, and the SelfTest protocol is
        /// set up the same way; protocols not listed add nothing.
        /// </summary>
        public void AddAnalysisResults(ProtocolType protocolType)
        {
            // Each protocol maps to one optional group, plus the melt curve pair for some of them.
            // Calling this twice for the same protocol adds nothing new, because every add path
            // checks for an existing entry first.
            switch (protocolType)
            {
                case ProtocolType.AlleleDiscrimination:
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationPlateRead:
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case ProtocolType.Allele_Fluorescent_Probe:
                case ProtocolType.AlleleDiscriminationAndQuantitation:
                case ProtocolType.AlleleDiscriminationAndQuantitationFAM:
                case ProtocolType.SelfTest:
                    {
                        // Melt curve should be done separately due to its different way of handling the plate
                        // specifically, it needs to handle all plates combined for submasters.
                        this.AddAnalysisResults(AnalysisResultsGroup.ScatterPlot);
                        this.AddMeltCurveAnalysisResult();
                    }
                    break;
                // Relative quantity and error bars, plus the melt curve pair.
                case ProtocolType.ComparativeQuantitation:
                    {
                        this.AddAnalysisResults(AnalysisResultsGroup.RelativeQuantityAndErrorBars);
                        this.AddMeltCurveAnalysisResult();
                    }
                    break;
                case ProtocolType.QPCRdsDNABindingDye:
                    {
                        this.AddAnalysisResults(AnalysisResultsGroup.StandardCurve);
                        this.AddMeltCurveAnalysisResult();
                    }
                    break;
                // Standard curve only, without melt curve results.
                case ProtocolType.QPCRFluorescentProbe:
                    {
                        this.AddAnalysisResults(AnalysisResultsGroup.StandardCurve);
                    }
                    break;
                // Melt curve pair only; this is the one branch that works without the core chain.
                case ProtocolType.HRMCalibrationPlate:
                    {
                        this.AddMeltCurveAnalysisResult();
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds one optional group if it is absent. The standard curve, relative quantity and
        /// scatter plot groups cast the threshold entry, and the last two also the well entry, so
        /// those entries must already be in the dictionary.
        /// </summary>
        public void AddAnalysisResults(AnalysisResultsGroup analysisResultGroup)
        {
            switch (analysisResultGroup)
            {
                case AnalysisResultsGroup.StandardCurve:
                    {
                        // Only the standard curve key is checked.
                        if (!this.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                        {
                            /* Standard Curve */
                            StandardCurveAnalysisResult standardCurveResult = new StandardCurveAnalysisResult(m_multiPlateRunModel, (ThresholdAnalysisResult)this.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult]);
                            standardCurveResult.AnalysisResultChanged += Result_AnalysisResultChanged;
                            this.AnalysisResults.Add(AnalysisResultType.StandardCurveAnalysisResult, standardCurveResult);
                        }
                    }
                    break;
                case AnalysisResultsGroup.RelativeQuantityAndErrorBars:
                    {
                        // Only the relative quantity key is checked; error bars are added and
                        // removed with it, so the two are present or absent together.
                        if (!this.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
                        {
                            RelativeQuantityAnalysisResult relativeQuantResult = 
                                new RelativeQuantityAnalysisResult(m_multiPlateRunModel, 
                                (ThresholdAnalysisResult)this.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult], 
                                (WellAnalysisResult)this.AnalysisResults[AnalysisResultType.WellAnalysisResult]);
                            relativeQuantResult.AnalysisResultChanged += Result_AnalysisResultChanged;
                            this.AnalysisResults.Add(AnalysisResultType.RelativeQuantityAnalysisResult, relativeQuantResult);

                            // Error bars are built from the relative quantity result just created,
                            // not from the threshold result.
                            ErrorBarsAnalysisResult errorBarResult = new ErrorBarsAnalysisResult(m_multiPlateRunModel, relativeQuantResult);
                            errorBarResult.AnalysisResultChanged += Result_AnalysisResultChanged;
                            this.AnalysisResults.Add(AnalysisResultType.ErrorBarsAnalysisResult, errorBarResult);
                        }
                    }
                    break;
                case AnalysisResultsGroup.ScatterPlot:
                    {
                        if (!this.AnalysisResults.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
                        {
                            ScatterPlotAnalysisResult scatterPlotResult = new ScatterPlotAnalysisResult(m_multiPlateRunModel,
                                (ThresholdAnalysisResult)this.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult],
                                (WellAnalysisResult)this.AnalysisResults[AnalysisResultType.WellAnalysisResult]);
                            scatterPlotResult.AnalysisResultChanged += Result_AnalysisResultChanged;
                            this.AnalysisResults.Add(AnalysisResultType.ScatterPlotAnalysisResult, scatterPlotResult);
                        }
                    }
                    break;
                case AnalysisResultsGroup.TextReport:
                    {
                        // The core chain already adds a text report, so outside the HRM case this
                        // creates one only after the TextReport group was removed; like that one,
                        // it is left unsubscribed.
                        if (!this.AnalysisResults.ContainsKey(AnalysisResultType.TextReportAnalysisResult))
                        {
                            /* Text Report Analysis Results */
                            TextReportAnalysisResults textReportResult = new TextReportAnalysisResults(m_multiPlateRunModel, (ThresholdAnalysisResult)this.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult]);
                            this.AnalysisResults.Add(AnalysisResultType.TextReportAnalysisResult, textReportResult);         
                        }
                    }
                    break;
                case AnalysisResultsGroup.MeltCurveAndDifferencePlots:
                    {
                        this.AddMeltCurveAnalysisResult();
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of the add method: each group removes the keys it added and unsubscribes the
        /// handler, and the melt curve group also disposes its results.
        /// </summary>
        public void RemoveAnalysisResults(AnalysisResultsGroup analysisResultGroup)
        {
            switch (analysisResultGroup)
            {
                case AnalysisResultsGroup.StandardCurve:
                    {
                        this.RemoveAnalysisResults(AnalysisResultType.StandardCurveAnalysisResult);
                    }
                    break;
                case AnalysisResultsGroup.RelativeQuantityAndErrorBars:
                    {
                        this.RemoveAnalysisResults(AnalysisResultType.RelativeQuantityAnalysisResult, AnalysisResultType.ErrorBarsAnalysisResult);
                    }
                    break;
                case AnalysisResultsGroup.ScatterPlot:
                    {
                        this.RemoveAnalysisResults(AnalysisResultType.ScatterPlotAnalysisResult);
                    }
                    break;
                case AnalysisResultsGroup.TextReport:
                    {
                        this.RemoveAnalysisResults(AnalysisResultType.TextReportAnalysisResult);
                    }
                    break;
                case AnalysisResultsGroup.MeltCurveAndDifferencePlots:
                    {
                        this.RemoveMeltCurveAnalysisResult();
                    }
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes before removing, so a removed result can no longer raise plate events;
        /// results removed here are not disposed.
        /// </summary>
        private void RemoveAnalysisResults(params AnalysisResultType[] analysisResults)
        {
            foreach (var key in analysisResults)
            {
                // Absent keys are skipped, so removing a group twice has no further effect.
                if (this.AnalysisResults.ContainsKey(key))
                {
                    this.AnalysisResults[key].AnalysisResultChanged -= Result_AnalysisResultChanged;
                    this.AnalysisResults.Remove(key);
                }
            }
        }

        /// <summary>
        /// Adds the melt curve and difference plots pair, creating them only when the fields are
        /// null; the early return keeps Dictionary.Add from throwing on a second call.
        /// </summary>
        private void AddMeltCurveAnalysisResult()
        {
            if (this.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                return;
            }

            // After RemoveMeltCurveAnalysisResult the fields are null, so a later add gets a new
            // pair instead of the disposed one.
            if (m_meltResult == null)
            {
                m_meltResult = new MeltCurveAnalysisResult(m_multiPlateRunModel);
                // Difference plot is from melt curve result so it doesn't need separate instantiating.
                m_diffPlotsResult = new DifferencePlotsResult(m_meltResult);
                // Only the melt result is subscribed; difference plot changes are not relayed.
                m_meltResult.AnalysisResultChanged += Result_AnalysisResultChanged;
            }
            
            this.AnalysisResults.Add(AnalysisResultType.MeltCurveAnalysisResult, m_meltResult);
            this.AnalysisResults.Add(AnalysisResultType.DifferencePlotsResult, m_diffPlotsResult);
        }

        /// <summary>
        /// Does nothing unless the melt curve entry exists, which also covers the Dispose calls
        /// below: the fields are set whenever that entry is present.
        /// </summary>
        private void RemoveMeltCurveAnalysisResult()
        {
            if (!this.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult)) 
            {
                return;
            }

            if (m_meltResult != null)
            {
                m_meltResult.AnalysisResultChanged -= Result_AnalysisResultChanged;
            }
            // Dictionary.Remove returns false rather than throwing on a missing key, so the
            // difference plot removal needs no check of its own.
            this.AnalysisResults.Remove(AnalysisResultType.MeltCurveAnalysisResult);

            this.AnalysisResults.Remove(AnalysisResultType.DifferencePlotsResult);

            // Dispose it because it shouldn't be reused. 
            m_meltResult.Dispose();
            m_diffPlotsResult.Dispose();

            // Nulled so that the next AddMeltCurveAnalysisResult builds a fresh pair.
            m_meltResult = null;
            m_diffPlotsResult = null;
        }
        
        /// <summary>
        /// Call this method whenever the analysis is changed.
        /// </summary>
        /// <param name="e">event args contains information about the analysis</param>
        protected virtual void OnAnalysisResultChanged(PlateAnalysisEventArgs e)
        {
            // Null when no one is subscribed; invoking it then would throw NullReferenceException.
            if (this.AnalysisResultChanged != null)
            {
                AnalysisResultChanged(this, e);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Standard dispose pattern: managed cleanup in Dispose(true), with finalization
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only managed results are released here, so a call with false does nothing.
            if (!disposing)
            {
                return;
            }

            if (AnalysisResults != null)
            {
                // Each entry is unsubscribed and disposed by index through ElementAt, and the
                // dictionary stays unchanged during the loop. Every value must implement
                // IDisposable for the cast to succeed, and the melt curve pair is disposed here as
                // ordinary entries.
                for (int i = 0; i < AnalysisResults.Count; i++)
                {
                    var analysisResult = AnalysisResults.Values.ElementAt(i);
                    analysisResult.AnalysisResultChanged -= Result_AnalysisResultChanged;
                    ((IDisposable)analysisResult).Dispose();
                    analysisResult = null;
                }
            }

            if (AnalysisErrors != null)
            {
                AnalysisErrors.Clear();
                AnalysisErrors = null;
            }

            // Cleared only after the loop, so every entry was disposed first; both properties are
            // null afterwards, and later calls that touch them fail.
            if (AnalysisResults != null)
            {
                AnalysisResults.Clear();
                AnalysisResults = null;
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Shared handler for all subscribed results: it wraps the stored result for the sender in
        /// new plate event args and raises AnalysisResultChanged.
        /// </summary>
        protected void Result_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            PlateAnalysisEventArgs plateEventArgs = new PlateAnalysisEventArgs();
            // The cast holds for every sender subscribed in this class, since all of them are
            // stored as IAnalysisResult.
            plateEventArgs.AnalysisResult = GetAnalysisResult((IAnalysisResult)sender, e.AnalysisResultType);
            this.OnAnalysisResultChanged(plateEventArgs);
        }

        #endregion
    }
}
