using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Math.Qpcr;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Analysis result for plate.
    /// </summary>
    public class WellAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
    {
        #region Fields
        
        private readonly int r_amplificationAveragingPoints;

        /// <summary>
        /// Adaptive baseline correction analysis result
        /// </summary>
        private readonly AdaptiveBaselineCorrectionAnalysisResult r_adaptiveBaselineCorrectionAnalysisResult;

        /// <summary>
        /// R result values
        /// </summary>
        readonly WellAnalysisResultDataCollection r_rValues;

        /// <summary>
        /// Rn result values
        /// </summary>
        readonly WellAnalysisResultDataCollection r_rnValues;

        /// <summary>
        /// Delta R result values
        /// </summary>
        readonly WellAnalysisResultDataCollection r_dRValues;

        /// <summary>
        /// Delta Rn result values
        /// </summary>
        readonly WellAnalysisResultDataCollection r_dRnValues;

        /// <summary>
        /// Multi single plate to run screen set model instance
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;

        /// <summary>
        /// Indicates whether current analysis computation is in progress 
        /// </summary>
        private bool m_isComputeResultInProgress;

        /// <summary>
        /// Indicates whether replicate usage property is changed or not
        /// </summary>
        private bool m_replicateUsageChanged;

        /// <summary>
        /// Indicates whether update the BackgroundStartCycle or BackgroundEndCycle
        /// </summary>
        private bool m_ignoreThresholdUpdate;

        /// <summary>
        /// Indicates whether smoothing usage property is changed or not
        /// </summary>
        private bool m_smoothingUsageChanged;



        /// <summary>
        /// Worker object responsible for computing threshold background values in a separate thread
        /// </summary>
        private BackgroundWorker m_computeResultWorker;

        /// <summary>
        /// holds the current instrumentData event trigger sender object
        /// </summary>
        private IPlateRunInstrumentData m_currentPlateRunInstrumentDataObject;

        /// <summary>
        /// Holds the last instrument data set received while a computation was running.
        /// </summary>
        private InstrumentDataEventArgs m_lastInstrumentDataEvent;

        #endregion

        #region Events

        /// <summary>
        /// Event raised whenever analysis result is computed
        /// </summary>
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        #endregion

        #region Constructors and Destructors


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">The multiPlateRunScreenSetModel instance</param>
        /// <param name="adaptiveBaselineCorrectionAnalysisResult">Adaptive baseline correction analysis result</param>
        public WellAnalysisResult(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
            AdaptiveBaselineCorrectionAnalysisResult adaptiveBaselineCorrectionAnalysisResult)
        {
            // If the setting cannot be parsed as an integer, the window becomes 0 and smoothing
            // then applies to any curve longer than 0 points.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("AmplificationAveragingPoints") ?? "5",
            out r_amplificationAveragingPoints);

            m_multiPlateRunScreenSetModel = multiPlateRunScreenSetModel;

            r_adaptiveBaselineCorrectionAnalysisResult = adaptiveBaselineCorrectionAnalysisResult;


            m_multiPlateRunScreenSetModel.PlateAdded += MultiPlateRunScreenSetModel_PlateAdded;
            m_multiPlateRunScreenSetModel.PlateRemoved += MultiPlateRunScreenSetModel_PlateRemoved;

            // Subscribes to each plate present now; plates added later are subscribed in the
            // PlateAdded handler, and every subscription here must be removed in Dispose and on
            // plate removal.
            foreach (SinglePlateRunScreenSetModel model in m_multiPlateRunScreenSetModel)
            {
                model.AnalysisScreenModel.AnalysisCriteria.SegmentChanged += SegmentChanged;
                model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged +=
                    ThermalProfileProtocol_ElementChanged;
                model.PlateRunInstrumentData.InstrumentDataChanged += InstrumentDataChanged;
                model.PlateRunInstrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
                model.PlateRunInstrumentData.InstrumentDataStructureChanged +=
                    PlateRunInstrumentData_InstrumentDataStructureChanged;
                model.AnalysisScreenModel.AnalysisCriteria.SmoothingUsageChanged += SmoothingUsageChanged;
                model.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += ReplicateUsageChanged;
                model.AnalysisScreenModel.AnalysisCriteria.AdaptiveBaselineCorrectionCycleChanged +=
                    AdaptiveBaselineCorrectionCycleChanged;
                model.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
                model.PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;
                model.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
            }


            AnalysisType = AnalysisResultType.WellAnalysisResult;

            r_rValues = new WellAnalysisResultDataCollection();

            r_rnValues = new WellAnalysisResultDataCollection();

            r_dRValues = new WellAnalysisResultDataCollection();

            r_dRnValues = new WellAnalysisResultDataCollection();

            RIndividualValues = new WellAnalysisResultDataCollection();

            RnIndividualValues = new WellAnalysisResultDataCollection();

            DRIndividualValues = new WellAnalysisResultDataCollection();

            DRnIndividualValues = new WellAnalysisResultDataCollection();

            DataForBaselineCorrectionAlgorithm = new WellAnalysisResultDataCollection();
        }

        #endregion
        /// <summary>
        /// Property that returns whether the analysis result object contains data.
        /// </summary>
        public bool HasData
        {
            // Only R values are checked, since every other curve is derived from R.
            get { return RValues != null && RValues.HasData; }
        }

        /// <summary>
        /// Property representing the analysis type
        /// </summary>
        public AnalysisResultType AnalysisType { get; private set; }

        /// <summary>
        /// Gets the collection R result data values. Valid if replicate usage is false 
        /// </summary>
        public WellAnalysisResultDataCollection RValues
        {
            get { return r_rValues; }
        }


        /// <summary>
        /// Gets the collection Rn result data values. Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection RnValues
        {
            get { return r_rnValues; }
        }



        /// <summary>
        /// Gets the collection DR result data values. Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection DRValues
        {
            get { return r_dRValues; }
        }

        /// <summary>
        /// Gets the collection DRn result data values. Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection DRnValues
        {
            get { return r_dRnValues; }
        }

        /// <summary>
        /// The result data collection contains individual well's R data.Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection RIndividualValues { get; private set; }

        /// <summary>
        /// The result data collection contains individual well's Rn data.Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection RnIndividualValues { get; private set; }

        /// <summary>
        /// The result data collection contains individual well's delta R data.Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection DRIndividualValues { get; private set; }

        /// <summary>
        /// The result data collection contains individual well's delta Rn data.Valid if replicate usage is false
        /// </summary>
        public WellAnalysisResultDataCollection DRnIndividualValues { get; private set; }

        /// <summary>
        /// The collection contains data used for base line correction algorithm.
        /// This data may be crosstalk compensated and smoothed .
        /// </summary>
        public WellAnalysisResultDataCollection DataForBaselineCorrectionAlgorithm { get; private set; }

        #region Event Handlers

        /// <summary>
        /// Handler invoked when number of cycle is changed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void ThermalProfileProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            if(e is ItemChangedEventArgs<IThermalProfileProtocolSegment>)
            {
                ItemChangedEventArgs<IThermalProfileProtocolSegment> itemChangedEventArgs =
                    e as ItemChangedEventArgs<IThermalProfileProtocolSegment>;
                if (itemChangedEventArgs != null &&
                    itemChangedEventArgs.CauseEventArgs is NumberOfCyclesRequestedChangedEventArgs)
                {
                    IThermalProfileProtocolModel thermalProfileProtocolModel =
                        sender as IThermalProfileProtocolModel;

                    SinglePlateRunScreenSetModel model =
                        GetSinglePlateRunScreenSetModel(thermalProfileProtocolModel);
                    // Only cycle-count changes on the segment used as the amplification segment of
                    // that plate affect the background window.
                    if (model != null && itemChangedEventArgs.Index == model.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber)
                    {
                        UpdateBackgroundThresholdCycle(model);
                    }
                        
                }
            }

        }

        /// <summary>
        /// Invoked when the plate protocol element changes and the sender was a WellModel (dye name, replicated index, well type, well name)
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (e is ItemChangedEventArgs<IPlateProtocolWell>)
            {
                ItemChangedEventArgs<IPlateProtocolWell> itemChangedEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
                if (itemChangedEventArgs != null )
                {
                    // An exact type match is used, so a derived optical-path event type would not
                    // be routed here; only a dye assignment change inside the optical path
                    // triggers a recompute.
                    if (itemChangedEventArgs.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
                    {
                        AssignedDyeNameChangedEventArgs assignedDyeNameChangedEventArgs =
                            (
                                (ItemChangedEventArgs<IPlateProtocolOpticalPath>) itemChangedEventArgs.CauseEventArgs
                            ).CauseEventArgs as AssignedDyeNameChangedEventArgs;
                        if (assignedDyeNameChangedEventArgs != null)
                        {
                            ComputeAnalysisResult();
                        }
                    }
                    else
                    {
                      // Replicate index, well type and well name all feed replicate grouping or
                      // result labelling, so each forces a full recompute.
                      if (itemChangedEventArgs.CauseEventArgs is ReplicateIndexChangedEventArgs ||
                        itemChangedEventArgs.CauseEventArgs is WellTypeChangedEventArgs ||
                        itemChangedEventArgs.CauseEventArgs is WellNameChangedEventArgs)
                      {
                        this.ComputeAnalysisResult();
                      }
                    }
                }
            }

            
        }

        /// <summary>
        /// Handler invoked when selection is changed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                this.ComputeAnalysisResult();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

        }

        /// <summary>
        /// Invoked when a plate is removed. Action taken: unsubscribe from amp settings events and remove the analysis results for plate
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void MultiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
        {
            // Removing the handlers keeps a removed plate from triggering further recomputes; the
            // recompute below then drops its results.
            SinglePlateRunScreenSetModel model = sender as SinglePlateRunScreenSetModel;
            if (model != null)
            {

                model.AnalysisScreenModel.AnalysisCriteria.SegmentChanged -= SegmentChanged;
                model.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= ReplicateUsageChanged;
                model.AnalysisScreenModel.AnalysisCriteria.SmoothingUsageChanged -= SmoothingUsageChanged;
                model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged -= ThermalProfileProtocol_ElementChanged;
                model.PlateRunInstrumentData.InstrumentDataChanged -= InstrumentDataChanged;
                model.PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
                model.PlateRunInstrumentData.InstrumentDataStructureChanged -= PlateRunInstrumentData_InstrumentDataStructureChanged;
                model.AnalysisScreenModel.AnalysisCriteria.AdaptiveBaselineCorrectionCycleChanged -= AdaptiveBaselineCorrectionCycleChanged;
                model.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
                model.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;
                model.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
            }

            ComputeAnalysisResult();
        }

        /// <summary>
        /// Invoked when a new plate is added. Action taken: subscribe to amp settings events and remove the analysis results for plate
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void MultiPlateRunScreenSetModel_PlateAdded(object sender, EventArgs e)
        {
            // The same handlers as in the constructor, so an added plate behaves like one present
            // at construction.
            SinglePlateRunScreenSetModel model = sender as SinglePlateRunScreenSetModel;
            if (model != null)
            {
                model.AnalysisScreenModel.AnalysisCriteria.SegmentChanged += SegmentChanged;
                model.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += ReplicateUsageChanged;
                model.AnalysisScreenModel.AnalysisCriteria.SmoothingUsageChanged += SmoothingUsageChanged;
                model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged +=
                    ThermalProfileProtocol_ElementChanged;
                model.PlateRunInstrumentData.InstrumentDataChanged += InstrumentDataChanged;
                model.PlateRunInstrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
                model.PlateRunInstrumentData.InstrumentDataStructureChanged +=
                    PlateRunInstrumentData_InstrumentDataStructureChanged;
                model.AnalysisScreenModel.AnalysisCriteria.AdaptiveBaselineCorrectionCycleChanged +=
                    AdaptiveBaselineCorrectionCycleChanged;
                model.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged +=
                    ShallowPlateSelection_SelectionChanged;
                model.PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;
                model.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
            }
            ComputeAnalysisResult();
        }

        /// <summary>
        /// Invoked when a plate protocol property changes and the property affect anaylsis results
        /// (reference dye...)
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void PlateProtocol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the reference dye affects the results, since Rn is normalised
                // by that dye.
                if (e != null && e.PropertyName == "ReferenceDye")
                {
                    ComputeAnalysisResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }


        /// <summary>
        /// Invoked when smoothing usage changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void SmoothingUsageChanged(object sender, EventArgs e)
        {
            try
            {
                // Set only for the duration of the call so ComputeAdaptiveStartEndCycle keeps the
                // existing adaptive baseline cycles when only smoothing usage changed; this holds
                // only when the computation runs synchronously.
                m_smoothingUsageChanged = true;
                ComputeAnalysisResult(false);
            }
            finally
            {
                m_smoothingUsageChanged = false;
            }
        }


        internal bool IgnoreThresholdUpdate
        {
            get { return m_ignoreThresholdUpdate; }
        }

        /// <summary>
        /// Invoked when replicate usage changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void ReplicateUsageChanged(object sender, EventArgs e)
        {
            IgnoreComputeAnalysisResultEventArgs ignoreComputeAnalysisResultEventArgs =
                e as IgnoreComputeAnalysisResultEventArgs;
            // The criteria can signal a replicate change that must not trigger a recompute; such
            // events carry IgnoreComputeAnalysisResultEventArgs.
            if (ignoreComputeAnalysisResultEventArgs != null)
            {
                return;
            }
            try
            {
                // Set here but cleared only by ComputeFluorescenceResults when it finishes; if the
                // computation is dropped by the re-entrancy guard it stays true until the next
                // completed computation.
                m_ignoreThresholdUpdate = true;
                m_replicateUsageChanged = true;
                // The flag is reset in finally right after this returns; the computation runs
                // synchronously here, so ComputeAdaptiveStartEndCycle sees the flag still set.
                ComputeAnalysisResult(false,true);
            }
            finally
            {
                m_replicateUsageChanged = false;
            }
        }

        /// <summary>
        /// Invoked when the UserRequestedCycle changes;
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void AdaptiveBaselineCorrectionCycleChanged(object sender, EventArgs e)
        {
            IAnalysisCriteria criteria = sender as IAnalysisCriteria;
            if (criteria != null)
            {
                var singlePlateRunScreenSetModel = GetSinglePlateRunScreenSetModel(criteria);
                // Only delta values of this one plate are recomputed, reusing the R and Rn values
                // already stored; no full recompute is needed when just the baseline window moves.
                ComputeDeltaRAndDeltaRn(m_multiPlateRunScreenSetModel.IndexOf(singlePlateRunScreenSetModel));
                OnAnalysisResultChanged();
            }

        }

        /// <summary>
        /// Invoked when the SelectedSegmentRequestedCycle changes;
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void AnalysisCriteria_SelectedSegmentRequestedCycleChanged(object sender, EventArgs e)
        {
            IAnalysisCriteria criteria = sender as IAnalysisCriteria;
            if (criteria != null)
            {
                SinglePlateRunScreenSetModel model = GetSinglePlateRunScreenSetModel(criteria);
                UpdateBackgroundThresholdCycle(model);
            }

        }

        /// <summary>
        /// Updates the background threshold cycle if the SelectedPlateProtocolSegment requested cycles changes
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void SegmentChanged(object sender, EventArgs e)
        {
            IAnalysisCriteria criteria = sender as IAnalysisCriteria;
            if (criteria != null)
            {
                SinglePlateRunScreenSetModel model = GetSinglePlateRunScreenSetModel(criteria);
                UpdateBackgroundThresholdCycle(model);
            }
        }


        /// <summary>
        /// Recomputes the analysis result when the instrument data structure changes
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void PlateRunInstrumentData_InstrumentDataStructureChanged(object sender,
                                                                           InstrumentDataStructureChangedEventArgs e)
        {
            // The recompute is requested before the cycle marker is reset; when dispatched the
            // computation runs after the reset.
            ComputeAnalysisResult();

            ResetAnalysisResultData();


        }


        /// <summary>
        /// Analysis result is computed whenever instrument data is cleared. Need to handle the instance when cycle
        /// number changes from 1 to 1 for fluorescence data (as in channel align)
        /// </summary>
        /// <param name="sender">Event data</param>
        /// <param name="e">Event data</param>
        private void PlateRunInstrumentData_InstrumentDataClearNotification(object sender, InstrumentDataClearNotification e)
        {
            ComputeAnalysisResult();
            ResetAnalysisResultData();
        }

        /// <summary>
        /// Handler for instrument data change - computes analysis result
        /// </summary>
        /// <param name="sender">Event sender - instrument data object</param>
        /// <param name="e">Event data</param>
        private void InstrumentDataChanged(object sender, InstrumentDataEventArgs e)
        {
            // Only the most recent sender is kept; the worker uses it solely as a non-null gate,
            // not to pick which plate to compute.
            m_currentPlateRunInstrumentDataObject = sender as IPlateRunInstrumentData;

            if (m_computeResultWorker == null)
            {
                m_computeResultWorker = new BackgroundWorker();
                m_computeResultWorker.DoWork += m_computeResultWorker_DoWork;
                m_computeResultWorker.RunWorkerCompleted += m_computeResultWorker_RunWorkerCompleted;
            }
            // Every event is queued, even while the worker is busy, so the completed handler can
            // restart the worker until the queue is empty.
            lock (m_instrumentDataEventQueue)
            {
                m_instrumentDataEventQueue.Enqueue(e);
            }
            if (m_computeResultWorker.IsBusy)
            {
                m_lastInstrumentDataEvent = e;
            }
            else
            {
                m_computeResultWorker.RunWorkerAsync(e);
            }
        }

        private void m_computeResultWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Events queued after the worker's loop finished but before completion would otherwise
            // sit unprocessed until the next instrument event, so the worker is restarted here.
            if (m_instrumentDataEventQueue.Count > 0)
            {
                m_computeResultWorker.RunWorkerAsync();
            }
        }

        private void m_computeResultWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Drains every queued event in one worker pass; the cycle check below collapses a
            // burst of events to one recompute per new cycle.
            while (m_instrumentDataEventQueue.Count > 0)
            {
                InstrumentDataEventArgs e1;
                lock (m_instrumentDataEventQueue)
                {
                    e1 = m_instrumentDataEventQueue.Dequeue();
                }
                // A NewCycle event is acted on only when its cycle is beyond the last computed
                // one, so repeated or stale notifications for the same cycle are dropped;
                // DataStructureChanged events are always acted on. Example: after cycle 7 is
                // computed, a second event for cycle 7 is skipped and cycle 8 triggers a
                // recompute.
                if (m_currentPlateRunInstrumentDataObject != null && (
                        (e1.DataCollectionIndicator == InstrumentDataCollectionProgress.InProgress &&
                         e1.CycleIndex > this.m_oldCycleNumber)
                        || e1.DataCollectionIndicator == InstrumentDataCollectionProgress.DataStructureChanged
                        )
                    )
                {
                    ComputeAnalysisResult();
                    m_oldCycleNumber = e1.CycleIndex;
                } 
            }
            
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the analysis result fur a given analysis term, optical path and cycle
        /// </summary>
        /// <param name="analysisTerm">The analysis term - R, DeltaR, ComputeRn, DeltaRn</param>
        /// <param name="cycleIndex">The cycle</param>
        /// <param name="plateIndex">The plate index</param>
        /// <param name="wellIndex">The well index</param>
        /// <param name="dyeIndex">The optic path</param>
        /// <returns>Double.NaN if not exists</returns>
        public double GetWellResultForTermAtCycle(string analysisTerm, int cycleIndex, int plateIndex, int wellIndex,
                                                  int dyeIndex)
        {
            double retVal;
            try
            {
                switch (analysisTerm)
                {
                    case "R":
                        {
                            // Missing entries and out-of-range cycle indices all yield NaN, the
                            // latter through the catch below.
                            retVal = (r_rValues[plateIndex, wellIndex, dyeIndex] != null && r_rValues[plateIndex, wellIndex, dyeIndex].Data != null)
                                ? r_rValues[plateIndex, wellIndex, dyeIndex].Data[cycleIndex]
                                : Double.NaN;
                            break;
                        }


                    case "DeltaR":
                        {
                            retVal = (r_dRValues[plateIndex, wellIndex, dyeIndex] != null && r_dRValues[plateIndex, wellIndex, dyeIndex].Data != null)
                                ? r_dRValues[plateIndex, wellIndex, dyeIndex].Data[cycleIndex]
                                : Double.NaN;
                            break;
                        }

                    case "ComputeRn":
                        {
                            retVal = (r_rnValues[plateIndex, wellIndex, dyeIndex] != null && r_rnValues[plateIndex, wellIndex, dyeIndex].Data != null)
                                ? r_rnValues[plateIndex, wellIndex, dyeIndex].Data[cycleIndex]
                                : Double.NaN;
                            break;
                        }

                    case "DeltaRn":
                        {
                            retVal = (r_dRnValues[plateIndex, wellIndex, dyeIndex] != null && r_dRnValues[plateIndex, wellIndex, dyeIndex].Data != null)
                                ? r_dRnValues[plateIndex, wellIndex, dyeIndex].Data[cycleIndex]
                                : Double.NaN;
                            break;
                        }


                    default:
                        retVal = Double.NaN;
                        break;
                }

            }

            catch
            {
                retVal = Double.NaN;
            }
            return retVal;
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Gets the single plate model that uses a given <see cref="IAnalysisCriteria"/> instance
        /// </summary>
        /// <param name="criteria">The analysis criteria</param>
        /// <returns>single plate run screen model or null if not found</returns>
        private SinglePlateRunScreenSetModel GetSinglePlateRunScreenSetModel(IAnalysisCriteria criteria)
        {
            foreach (SinglePlateRunScreenSetModel model in m_multiPlateRunScreenSetModel)
            {
                if (model.AnalysisScreenModel.AnalysisCriteria == criteria)
                {
                    return model;
                }
            }
            return null;
        }


        /// <summary>
        /// Get the current set which uses the given
        /// </summary>
        /// <param name="thermalProfileProtocol">Threshold protocol model instance</param>
        /// <returns>single plate run screen model or null if not found</returns>
        private SinglePlateRunScreenSetModel GetSinglePlateRunScreenSetModel(IThermalProfileProtocolModel thermalProfileProtocol)
        {
            foreach (SinglePlateRunScreenSetModel model in m_multiPlateRunScreenSetModel)
            {
                if (model.ThermalProfileSetupScreenModel.ThermalProfileProtocol == thermalProfileProtocol)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the BackgroundStartCycle and BackgroundEndCycle if size of the AmpStage was changed.
        /// </summary>
        /// <param name="singlePlateRun">the SinglePlateRun instance</param>
        private void UpdateBackgroundThresholdCycle(SinglePlateRunScreenSetModel singlePlateRun)
        {
            IThermalProfileProtocolSegment thermalProfileProtocolSegment;
            int numberOfCyclesRequested = 0;
            int ampSegNumber = singlePlateRun.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
            if (ampSegNumber != -1)
            {
                thermalProfileProtocolSegment =
                    singlePlateRun.ThermalProfileSetupScreenModel.ThermalProfileProtocol[ampSegNumber];

                numberOfCyclesRequested
                    = thermalProfileProtocolSegment.NumberOfCyclesRequested;
            }

            // Clamps the background window to the cycle count of the amplification segment.
            // Example: with 40 cycles and an end cycle of 45, the end cycle becomes 40. With no
            // amplification segment (-1) the limit is 0, so both cycles are clamped to 0.
            if (singlePlateRun.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle > numberOfCyclesRequested)
            {
                singlePlateRun.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle = numberOfCyclesRequested;
            }
            // The start cycle is clamped after the end cycle, using the same limit, so both stay
            // within the segment.
            if (singlePlateRun.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle > numberOfCyclesRequested)
            {
                singlePlateRun.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle = numberOfCyclesRequested;
            }
            ComputeAnalysisResult();
        }
        /// <summary>
        /// Resets the analysis result
        /// </summary>
        public void ResetAnalysisResultData()
        {
            m_oldCycleNumber = -1;
        }

        /// <summary>
        /// Initializes the analysis result data and invokes computations of the R and Rn results. Raises
        /// the FluorescenceResultChanged event on the dispatcher thread.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            ComputeAnalysisResult(true);
        }


        /// <summary>
        /// Initializes the analysis result data and invokes computations of the R and Rn results. Raises
        /// the FluorescenceResultChanged event, on specified thread ( dispatcher or current ).
        /// </summary>
        /// <param name="dispatcherInvoke">Indicates whether or not to do the analysis results computation on the dispatcher threasd or a different one</param>
        public void ComputeAnalysisResult(bool dispatcherInvoke)
        {
            ComputeAnalysisResult(dispatcherInvoke, false);
        }


        /// <summary>
        /// Initializes the analysis result data and invokes computations of the R and Rn results. Raises
        /// the FluorescenceResultChanged event, on specified thread ( dispatcher or current ).
        /// </summary>
        /// <param name="dispatcherInvoke">Indicates whether or not to do the analysis results computation on the dispatcher threasd or a different one</param>
        /// <param name="ignoreThresholdUpdate">Indicate whether or not to update the threshold. Default value is false</param>
        public void ComputeAnalysisResult(bool dispatcherInvoke, bool ignoreThresholdUpdate)
        {
            // Re-entrancy guard: while a computation is pending or running, further requests are
            // dropped rather than queued. The flag is cleared only in the finally of
            // ComputeFluorescenceResults, so a dispatched computation holds it until it actually
            // runs.
            if (!m_isComputeResultInProgress)
            {
                m_isComputeResultInProgress = true;
                // Stored here and read through IgnoreThresholdUpdate while the computation runs;
                // it is reset to false when the computation ends.
                m_ignoreThresholdUpdate = ignoreThresholdUpdate;
                var app = System.Windows.Application.Current;
                if (app != null)
                {
                    // With a WPF application present and dispatcherInvoke set, the work is posted
                    // to the UI thread and this call returns at once. Without an application, or
                    // with dispatcherInvoke false, it runs synchronously on the calling thread,
                    // which may be the background worker.
                    if (dispatcherInvoke)
                    {
                        app.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker) delegate
                                {
                                    ComputeFluorescenceResults();
                                });
                        return;
                    }
                }


                ComputeFluorescenceResults();
            }
        }


        /// <summary>
        /// Computes the fluorescence result
        /// </summary>
        private void ComputeFluorescenceResults()
        {
            try
            {
                // All result collections are cleared before any plate is recomputed, so filtered
                // plates and plates without data for the selected segment end up with no entries
                // instead of stale ones.
                r_rValues.Clear();
                r_rnValues.Clear();
                r_dRValues.Clear();
                r_dRnValues.Clear();

                RIndividualValues.Clear();
                RnIndividualValues.Clear();
                DRIndividualValues.Clear();
                DRnIndividualValues.Clear();

                DataForBaselineCorrectionAlgorithm.Clear();

                if (m_multiPlateRunScreenSetModel != null)
                {
                    for (int index = 0; index < m_multiPlateRunScreenSetModel.PlateCount; index++)
                    {
                        if (m_multiPlateRunScreenSetModel.IsPlateFiltered(index) == false)
                        {
                            var model = m_multiPlateRunScreenSetModel[index];
                            var analysisCriteria = model.AnalysisScreenModel.AnalysisCriteria;
                            var plateRunInstrumentData = model.PlateRunInstrumentData;

                            int segmentIndex = analysisCriteria.AmpSegmentNumber;
                            int elementIndex = analysisCriteria.AmpSegmentElementNumber;

                            // A plate is skipped when the amplification segment or its element has
                            // no data yet, which is normal early in a run.
                            if (plateRunInstrumentData.SegmentDataList.ContainsKey(segmentIndex) &&
                                plateRunInstrumentData.SegmentDataList[segmentIndex].SegmentElementData.ContainsKey(elementIndex))
                            {
                                ISegmentElementData fluorescenceData =plateRunInstrumentData.SegmentDataList[segmentIndex].SegmentElementData[elementIndex];

                                ComputeRAndRn(index,fluorescenceData);
                                ComputeAdaptiveStartEndCycle(index);
                            }
                        }
                    }
                    // Raised once after all plates are processed, even when none had data, so
                    // listeners see the cleared state.
                    OnAnalysisResultChanged();
                }

            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            finally
            {
                m_isComputeResultInProgress = false;
                m_ignoreThresholdUpdate = false;
            }

        }

        /// <summary>
        /// Get the fluorescence data for a given optic path with applied offset
        /// </summary>
        /// <param name="fluorescenceData">Fluorescence data</param>
        /// <param name="path">Optic path</param>
        /// <param name="offset">Crosstalk offset</param>
        /// <returns>Fluorescence data processed with offset if offset > 0</returns>
        private IDoubleVector GetPreCrosstalkData(
            IDictionary<int, OpticPathData> fluorescenceData, int path, double offset)
        {
            IDoubleVector retVal = null;
            if (fluorescenceData.ContainsKey(path))
            {
                // Returns null when the source path has no data, so that path contributes no
                // crosstalk.
                retVal = fluorescenceData[path].GetPlateauCycleValues();
            }
            else
            {
                return null;
            }

            // Scales the source curve by offset percent. Example: offset 2.5 turns a value of 1000
            // into 25, which is then subtracted from the target path. For offset 0 or less the
            // curve is returned unscaled, though callers skip zero offsets.
            if (offset > 0 && retVal.Length > 0)
            {
                for (int i = 0; i < retVal.Length; ++i)
                {
                    retVal[i] = retVal[i] * offset / 100.0;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Computes the fluorescence R and Rn analysis results
        /// </summary>
        private void ComputeRAndRn(int plateIndex, ISegmentElementData fluorescenceData)
        {
            try
            {
                ErrorManager.StartLogging(this);
                var model = m_multiPlateRunScreenSetModel[plateIndex];
                var analysisCriteria = model.AnalysisScreenModel.AnalysisCriteria;

                int referenceDyeIndex = -1;
                string referenceDyeName = model.PlateSetupScreenModel.PlateProtocol.ReferenceDye;

                var crossTalkList =
                    analysisCriteria.CrosstalkCorrectionData.GetCrosstalkDataByIndex(model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList);

                // Crosstalk correction is applied only when at least one optical path has
                // crosstalk coefficients.
                bool doCrosstalkCorrection = (crossTalkList.Count > 0);



                // The reference dye index is reset per well; it holds the path whose dye
                // matched the reference name in the current well.
                foreach (int wellIndex in fluorescenceData.WellData.Keys)
                {
                    referenceDyeIndex = -1;
                    IDoubleVector preCrosstalkData = null;
                    foreach (int path in fluorescenceData.WellData[wellIndex].PathData.Keys)
                    {
                        string dyeName =
                            model.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[path].AssignedDyeName;
                        if (string.IsNullOrEmpty(dyeName) == false)
                        {
                            // The reference path is found by dye name, so every well with that dye
                            // assigned supplies its own reference curve.
                            if (referenceDyeName == dyeName)
                            {
                                referenceDyeIndex = path;
                            }

                            IDoubleVector originalData = null;

                            if (analysisCriteria.AmpSegmentElementType == SegmentElement.Plateau)
                            {
                                originalData = fluorescenceData.WellData[wellIndex].PathData[path].GetPlateauCycleValues();

                                if (originalData != null && originalData.Length > 0)
                                {
                                    // Registers the well and path that an error raised by the
                                    // following calculations will be attributed to.
                                    ErrorManager.SetErrorParameters(ErrorType.OneOrMoreWellPathContainsNull,
                                         new WellPathErrorParam(plateIndex, wellIndex, path));


                                    // apply crosstalk correction
                                    if (doCrosstalkCorrection && crossTalkList.ContainsKey(path))
                                    {
                                        var list = crossTalkList[path];
                                        if (list.Count > 0)
                                        {
                                            foreach (var item in list)
                                            {
                                                if (item.Value != 0.0)
                                                {
                                                    IDoubleVector crosstalkData = GetPreCrosstalkData(fluorescenceData.WellData[wellIndex].PathData, item.Key, item.Value);
                                                    if (crosstalkData != null)
                                                    {
                                                        for (int i = 0; i < originalData.Length; ++i)
                                                        {
                                                            // Each crosstalk source is subtracted in turn and
                                                            // the result is floored at 0, since negative
                                                            // fluorescence is not meaningful. Example: 20 minus
                                                            // a crosstalk of 25 gives 0, not -5.
                                                            originalData[i] -= crosstalkData[i];

                                                            if (originalData[i] < 0.0)
                                                            {
                                                                originalData[i] = 0.0;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }

                                    DataDoubleVector preAverageData = new DataDoubleVector();
                                    DataDoubleVector averageData = new DataDoubleVector();

                                    // A separate copy is smoothed with a 3-point window for the
                                    // baseline algorithm, so that smoothing never changes the R
                                    // curve.
                                    averageData.Data.AddRange(originalData.Data);
                                    // When a reference dye is set, this copy is left unsmoothed
                                    // here; the Rn copy built from it is smoothed further down
                                    // instead. Curves of 3 points or fewer are too short for the
                                    // window.
                                    if (string.IsNullOrEmpty(referenceDyeName) && averageData.Length > 3)
                                    {
                                        FluorescenceCalculator.CalculateMovingAverageWithCurveFitting(averageData, 3);
                                    }



                                    // Optional user smoothing uses the configured window, 5 when
                                    // the setting is missing, and applies to the curve reported as
                                    // R. The curve must be longer than the window.
                                    if (analysisCriteria.UseSmoothing && originalData.Length > this.r_amplificationAveragingPoints)
                                    {
                                        FluorescenceCalculator.CalculateMovingAverageWithCurveFitting(originalData, this.r_amplificationAveragingPoints);
                                    }
                                    preAverageData.Data.AddRange(originalData.Data);
                                    
                                    
                                    // The unsmoothed-by-user reference curve is kept so the
                                    // baseline Rn copy below is normalised by the same kind of
                                    // data as its numerator.
                                    if (referenceDyeName == dyeName)
                                    {
                                        preCrosstalkData = averageData;
                                    }


                                    WellAnalysisResultData dataForBaselineCorrection =new WellAnalysisResultData(plateIndex, wellIndex, path, dyeName, averageData);
                                    DataForBaselineCorrectionAlgorithm[plateIndex, wellIndex, path] =
                                        dataForBaselineCorrection;


                                    {
                                        WellAnalysisResultData excludedData =
                                            new WellAnalysisResultData(plateIndex, wellIndex, path, dyeName,
                                                                       preAverageData);
                                        r_rValues[plateIndex, wellIndex, path] = excludedData;

                                        // The individual R values receive their own copy so
                                        // replicate averaging, which rewrites RValues in place,
                                        // leaves the per-well curves untouched.
                                        var preAverage_Clone = new DataDoubleVector();
                                        preAverage_Clone.Data.AddRange(preAverageData.Data);
                                        var individualData = new WellAnalysisResultData(plateIndex, wellIndex,
                                            path, dyeName,
                                            preAverage_Clone);
                                        RIndividualValues[plateIndex, wellIndex, path] =
                                            individualData;
                                    }


                                }
                            }
                        }
                    }

                    // Rn is computed only when a reference dye is configured and its R curve
                    // exists for this well; otherwise the well has R but no Rn.
                    if (referenceDyeIndex >= 0 && string.IsNullOrEmpty(referenceDyeName) == false &&
                        r_rValues[plateIndex, wellIndex, referenceDyeIndex] != null)
                    {
                        IDoubleVector referenceDyeData = r_rValues[plateIndex, wellIndex, referenceDyeIndex].Data;
                        if (referenceDyeData != null && referenceDyeData.Length > 0)
                        {
                            // compute the rn value for the well
                            foreach (int path in fluorescenceData.WellData[wellIndex].PathData.Keys)
                            {
                                WellAnalysisResultData rData = r_rValues[plateIndex, wellIndex, path];
                                IDoubleVector data = rData != null ? rData.Data : null;
                                if (data != null && data.Length > 0)
                                {
                                    // Registers the well and path so a zero in the reference data
                                    // is reported for this well and path.
                                    ErrorManager.SetErrorParameters(ErrorType.OneOrMoreWellPathContainsZero, 
                                    new WellPathErrorParam(plateIndex, wellIndex, path));

                                    string dyeName = model.PlateSetupScreenModel.PlateProtocol[wellIndex].OpticalPathList[path].AssignedDyeName;
                                    DataDoubleVector rn = new DataDoubleVector();


                                    FluorescenceCalculator.ComputeRn(data, referenceDyeData, rn);
                                    DataDoubleVector rn_clone = new DataDoubleVector();
                                    rn_clone.Data.AddRange(rn.Data);
                                    RnIndividualValues[plateIndex, wellIndex, path] =
                                        new WellAnalysisResultData(plateIndex, wellIndex, path, dyeName, rn_clone);


                                    DataDoubleVector smoothedRn=new DataDoubleVector();
                                    // The baseline entry for the path is replaced by Rn built from
                                    // the baseline copies, then smoothed with a 3-point window
                                    // when longer than 3 points, so the adaptive baseline works on
                                    // normalised data when a reference dye exists.
                                    FluorescenceCalculator.ComputeRn(DataForBaselineCorrectionAlgorithm[plateIndex, wellIndex, path].Data,
                                        preCrosstalkData, smoothedRn);
                                    if (smoothedRn.Length > 3)
                                    {
                                        FluorescenceCalculator.CalculateMovingAverageWithCurveFitting(smoothedRn, 3);
                                    }





                                    WellAnalysisResultData rnForBaseLineCorrection = new WellAnalysisResultData(plateIndex, wellIndex, path, dyeName, smoothedRn);
                                    DataForBaselineCorrectionAlgorithm[plateIndex, wellIndex, path] =
                                        rnForBaseLineCorrection;

                                    WellAnalysisResultData excludedData = new WellAnalysisResultData(plateIndex, wellIndex, path, dyeName, rn);
                                    r_rnValues[plateIndex, wellIndex, path] = excludedData;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// ComputeAdaptiveStartEndCycle
        /// </summary>
        /// <param name="plateIndex">plate index</param>
        private void ComputeAdaptiveStartEndCycle(int plateIndex)
        {

            // Adaptive baseline cycles are recomputed only for non-end-point protocols and not
            // when the change was just replicate or smoothing usage, so those toggles keep the
            // current baseline windows. Delta values are always recomputed below.
            if (m_multiPlateRunScreenSetModel[plateIndex].CurrentProtocolType != ProtocolType.EndPoint &&
                !((m_replicateUsageChanged == true) || (m_smoothingUsageChanged == true)))
            {
                r_adaptiveBaselineCorrectionAnalysisResult.ComputeAnalysisResult(plateIndex,
                    DataForBaselineCorrectionAlgorithm);

            }

            ComputeDeltaRAndDeltaRn(plateIndex);
        }

        /// <summary>
        /// Computes the fluorescence DeltaR, DeltaRn and Adaptive Start and End Cycles analysis results
        /// </summary>
        /// <param name="plateIndex">The plate index</param>
        private void ComputeDeltaRAndDeltaRn(int plateIndex)
        {
            try
            {
                ErrorManager.StartLogging(this);
                var model = m_multiPlateRunScreenSetModel[plateIndex];

                var analysisCriteria = model.AnalysisScreenModel.AnalysisCriteria;

                for (int well = 0; well < model.PlateSetupScreenModel.PlateProtocol.WellCount; well++)
                {
                    for (int dye = 0; dye < model.PlateSetupScreenModel.PlateProtocol.OpticalPathCount; dye++)
                    {
                        string dyeName = model.PlateSetupScreenModel.PlateProtocol[well].OpticalPathList[dye].
                           AssignedDyeName;
                        if (string.IsNullOrEmpty(dyeName) == false)
                        {
                            // Both delta curves use the start and end cycles stored per well and
                            // dye, which ComputeAdaptiveStartEndCycle may have just updated.
                            int startCycle = analysisCriteria.BaselineCorrectionData[well][dye].StartCycle;
                            int endCycle = analysisCriteria.BaselineCorrectionData[well][dye].EndCycle;
                            
                            // Delta values are built from the individual R and Rn values, which
                            // replicate averaging never changes, so recomputing deltas does not
                            // compound averaging.
                            WellAnalysisResultData RData = RIndividualValues[plateIndex, well, dye];
                            if (RData != null)
                            {
                                var rawData = RData.Data;
                                if (rawData != null && rawData.Length > 0)
                                {
                                    ErrorManager.SetErrorParameters(ErrorType.SomeDyeModelErrorData, 
                                        new WellPathErrorParam(plateIndex, well, dye));

                                    DataDoubleVector dR = new DataDoubleVector();
                                    FluorescenceCalculator.ComputeDeltaFluorescenceValues(rawData, startCycle, endCycle, dR);
                                    
                                    WellAnalysisResultData fluorescenceData =
                                        new WellAnalysisResultData(plateIndex, well, dye, dyeName, dR);
                                    r_dRValues[plateIndex, well, dye] = fluorescenceData;

                                    // The individual delta values get clones because the shared
                                    // collections may be averaged in place below.
                                    DRIndividualValues[plateIndex, well, dye] = fluorescenceData.Clone();
                                }
                            }

                            WellAnalysisResultData rnData = RnIndividualValues[plateIndex, well, dye];
                            if (rnData != null)
                            {
                                var rnRawData = rnData.Data;
                                if (rnRawData != null && rnRawData.Length > 0)
                                {
                                    ErrorManager.SetErrorParameters(ErrorType.SomeDyeControlErrorData,
                                        new WellPathErrorParam(plateIndex, well, dye));
                                    
                                    DataDoubleVector dRn = new DataDoubleVector();
                                    FluorescenceCalculator.ComputeDeltaFluorescenceValues(rnRawData, startCycle, endCycle, dRn);


                                    WellAnalysisResultData fluorescenceData =
                                        new WellAnalysisResultData(plateIndex, well, dye, dyeName, dRn);
                                    r_dRnValues[plateIndex, well, dye] = fluorescenceData;

                                    DRnIndividualValues[plateIndex, well, dye] = fluorescenceData.Clone();
                                }
                            }
                        }
                    }
                }

                // Averaging replaces the values in the shared collections with replicate averages;
                // the individual collections keep the per-well curves.
                if (analysisCriteria.UseReplicates)
                {
                    ReplicateDataAnalysis replicateAnalysis = new ReplicateDataAnalysis(m_multiPlateRunScreenSetModel);
                    if (RValues.HasData)
                    {
                        replicateAnalysis.ComputeReplicateAveraging(RValues);
                    }

                    if (DRValues.HasData)
                    {
                        replicateAnalysis.ComputeReplicateAveraging(r_dRValues);
                    }

                    if (RnValues.HasData)
                    {
                        replicateAnalysis.ComputeReplicateAveraging(RnValues);
                    }

                    if (DRnValues.HasData)
                    {
                        replicateAnalysis.ComputeReplicateAveraging(r_dRnValues);
                    }
                }
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// Raises the FluorescenceResultChanged event
        /// </summary>
        protected virtual void OnAnalysisResultChanged()
        {
            if (AnalysisResultChanged != null)
            {
                AnalysisResultChanged(this, new AnalysisResultEventArgs(AnalysisResultType.WellAnalysisResult));
            }

        }

        #endregion


        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all globally managed resources.
            if (disposing)
            {
                // Mirrors the constructor subscriptions so the plate models do not keep this
                // object alive.
                if (m_multiPlateRunScreenSetModel != null)
                {
                    m_multiPlateRunScreenSetModel.PlateAdded -= MultiPlateRunScreenSetModel_PlateAdded;
                    m_multiPlateRunScreenSetModel.PlateRemoved -= MultiPlateRunScreenSetModel_PlateRemoved;

                    foreach (SinglePlateRunScreenSetModel model in m_multiPlateRunScreenSetModel)
                    {
                        model.AnalysisScreenModel.AnalysisCriteria.SegmentChanged -= SegmentChanged;
                        model.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged -=
                            ThermalProfileProtocol_ElementChanged;
                        model.PlateRunInstrumentData.InstrumentDataChanged -= InstrumentDataChanged;
                        model.PlateRunInstrumentData.InstrumentDataClearNotification -= 
                            PlateRunInstrumentData_InstrumentDataClearNotification;
                        model.PlateRunInstrumentData.InstrumentDataStructureChanged -=
                            PlateRunInstrumentData_InstrumentDataStructureChanged;
                        model.AnalysisScreenModel.AnalysisCriteria.SmoothingUsageChanged -= SmoothingUsageChanged;
                        model.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= ReplicateUsageChanged;
                        model.AnalysisScreenModel.AnalysisCriteria.AdaptiveBaselineCorrectionCycleChanged -=
                            AdaptiveBaselineCorrectionCycleChanged;
                        model.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -=
                            ShallowPlateSelection_SelectionChanged;
                        model.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;
                        model.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
                    }
                }
                m_multiPlateRunScreenSetModel = null;
                // Clearing the event drops all listeners so no result notifications are raised
                // after disposal.
                AnalysisResultChanged = null;
            }
        }

        #endregion


        #region IAnalysisErrorHandler Members

        /// <summary>
        /// Invoked when error has occurred 
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            if(e.ErrorType == ErrorType.OneOrMoreWellPathContainsNull ||
                e.ErrorType == ErrorType.OneOrMoreWellPathContainsZero ||
                e.ErrorType == ErrorType.SomeDyeModelErrorData ||
                e.ErrorType == ErrorType.SomeDyeControlErrorData)
            {
                // Errors are grouped by type, and each group is created on first use, so repeated
                // errors of a type add to one list.
                var errors = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisErrors;
                if(!errors.ContainsKey(e.ErrorType))
                {
                    errors.Add(e.ErrorType, new WellPathErrorList());    
                }
                var currentErrors = errors[e.ErrorType];

                currentErrors.Add(e.Parameters, e.Error);
            }
        }

        #endregion

        /// <summary>
        /// Cycle index of the last instrument event that triggered a recompute; -1 means none yet,
        /// so the first NewCycle event (index 0 or more) always passes the check in the worker.
        /// Reset to -1 after a clear or structure change so a run that restarts at a low cycle
        /// number is computed again.
        /// </summary>
        int m_oldCycleNumber = -1;

        Queue<InstrumentDataEventArgs> m_instrumentDataEventQueue = new Queue<InstrumentDataEventArgs>(); 

    }
}
