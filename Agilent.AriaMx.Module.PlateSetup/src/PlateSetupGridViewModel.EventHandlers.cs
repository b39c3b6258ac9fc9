/*
 * Event handlers for one plate grid view model. They react to changes in the plate protocol, well
 * selection, instrument run data, filters, analysis criteria and undo/redo, and they build a
 * PowerPoint slide. The handlers share m_multiPlateRunScreenSetModel and m_plateRunScreenSetModel,
 * and many of them are gated by OriginalWellDisplayMode. Instrument data events go into
 * m_instrumentDataEventQueue, and a BackgroundWorker drains that queue, posting each update to the
 * WPF dispatcher. The Subscribe methods remove a handler before adding it, so calling them again
 * never doubles a subscription. Most handlers end by calling PublishPlateSetupChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.ModelNew;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class PlateSetupGridViewModel : PlateSetupGridBase, IAddPowerPointSlide, INotifyAction
    {
        #region PlateProtocol
        /// <summary>
        /// Update Cq
        /// </summary>
        private void UpdateCq()
        {
            // NO_CQ is written to a dye's Cq whenever no number can be shown, and cqFormat renders
            // the number with two decimals.
            const string NO_CQ = "No Cq";
            double cq = double.NaN;
            string cqFormat = "{0:0.00}";

            // Any exception is only logged, so wells updated before the failure keep their new Cq
            // text and the rest keep their old text.
            try
            {
                // Every link in the chain must be present and must contain a threshold result;
                // otherwise the else branch below sets every dye in WellsToDisplay to NO_CQ.
                if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null
                    && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null 
                    && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null 
                    && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    // The "as" cast yields null if the entry is of another type, and the null
                    // check inside the loop then sends every dye of a selected well to NO_CQ.
                    ThresholdAnalysisResult result = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;
                    // The analysis keeps Cq under the threshold term (dR or dRn) of the fluorescence term in view.
                    var fluorescenceTerm = m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                    //adding the below flags to check if user has configured reference dye and if some dyes in plate setup are mapped to actual reference dye to enable or disable display of Cq on the fly.
                    var plateRunReferenceDyeFlag = fluorescenceTerm == AnalysisTerm.dRn && m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex < 0;

                    //Islist added to display Cq on the fly for display targets which dont have dyes mapped as reference dyes and user has configured the reference dye.
                    var displayTargets = m_plateRunScreenSetModel.PlateSetupScreenModel.GetDisplayTargets();
                    // This is a deferred LINQ query over display targets that have no control
                    // wells for this plate and term, so it is evaluated again on each Contains
                    // call in the dye loop below.
                    var targets = displayTargets.Where((t) => AnalysisResultsHelper.GetControlWellsForPath(m_multiPlateRunScreenSetModel, m_plateIndex, t, fluorescenceTerm).Count == 0);
                   
                    // Only selected wells get computed values; every dye of an unselected well is
                    // reset to NO_CQ.
                    foreach (var item in WellsToDisplay)
                    {
                        if (item.IsSelected)
                        {
                            foreach (var drug in item.Dyes)
                            {
                                // The results must hold a table for the term in view, or the dye
                                // shows NO_CQ.
                                if (result != null && result.ThresholdCycleResults != null && result.ThresholdCycleResults.ContainsKey(fluorescenceTerm))
                                {
                                    // Only the dR and dRn terms yield a number; any other
                                    // threshold term shows NO_CQ.
                                    if (fluorescenceTerm == AnalysisTerm.dR || fluorescenceTerm == AnalysisTerm.dRn)
                                    {
                                        // No Cq is shown in three cases: dRn is in view while the
                                        // protocol has no reference dye (index below zero), the
                                        // dye itself is the reference dye, or its assigned dye
                                        // name is among the targets without control wells.
                                        if (plateRunReferenceDyeFlag || drug.IsReferenceDye || targets.Contains(drug.AssignedDyeName))
                                            drug.Cq = NO_CQ;

                                        else
                                        {
                                            // The result table is indexed by plate, then well,
                                            // then dye.
                                            cq = result.ThresholdCycleResults[fluorescenceTerm][m_plateIndex, item.WellIndex, drug.DyeIndex];
                                            // Nonzero values are shifted up by one, so a stored
                                            // 24.37 is shown as 25.37, while 0 stays 0; NaN stays
                                            // NaN because NaN + 1 is NaN.
                                            cq = cq == 0 ? cq : cq + 1;
                                            // NaN becomes NO_CQ; any other value is formatted, for
                                            // example 25.37 becomes "25.37".
                                            drug.Cq = !double.IsNaN(cq) ? string.Format(cqFormat, cq) : NO_CQ;
                                        }
                                    }
                                    else
                                    {
                                        drug.Cq = NO_CQ;
                                    }
                                }
                                else
                                {
                                    drug.Cq = NO_CQ;
                                }
                            }
                        }
                        else
                        {
                            foreach (var drug in item.Dyes)
                            {
                                drug.Cq = NO_CQ;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in WellsToDisplay)
                    {
                        foreach (var drug in item.Dyes)
                        {
                            drug.Cq = NO_CQ;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace go only to the temp log; nothing is rethrown or shown to
                // the user.
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Subscribe ThresholdAnalysisResult's AnalysisResultChanged event
        /// </summary>
        private void SubscribeThresholdResultChangedEvent()
        {
            // The handler is attached only when there is at least one plate and a threshold result
            // exists; otherwise threshold changes do not refresh Cq through this path.
            if (m_multiPlateRunScreenSetModel != null 
                && m_multiPlateRunScreenSetModel.PlateCount > 0
                && m_multiPlateRunScreenSetModel.AnalysisModel != null 
                && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null 
                && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null 
                && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
            {
                // A direct cast, unlike the "as" in UpdateCq, so an entry of another type throws
                // here.
                var thresholdResult = (ThresholdAnalysisResult)m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                // Removing before adding leaves exactly one subscription, however often this runs;
                // removing a handler that is not attached does nothing.
                thresholdResult.AnalysisResultChanged -= ThresholdResult_AnalysisResultChanged;
                thresholdResult.AnalysisResultChanged += ThresholdResult_AnalysisResultChanged;
            }
        }

        /// <summary>
        /// Subscribe FluorescenceTerm's PropertyChangedEvent
        /// </summary>
        private void SubscribeFluorescenceTermChangedEvent()
        {
            if (m_multiPlateRunScreenSetModel != null 
                && m_multiPlateRunScreenSetModel.PlateCount > 0
                && m_multiPlateRunScreenSetModel.AnalysisModel != null 
                && m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
            {
                // The same remove-then-add pattern applies here; any property change on
                // TermSettings, not only the threshold term, triggers a Cq refresh.
                m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= FluorescenseTerm_PropertyChanged;
                m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += FluorescenseTerm_PropertyChanged;
            }
        }
        /// <summary>
        /// Subscribe the plate run instrument data events of a run data grid
        /// </summary>
        private void SubscribePlateRunInstrumentDataEvents()
        {
            // Only grids that started in RunData mode listen to instrument data; the three
            // handlers are re-attached together so that their sets stay in step.
            if (this.m_plateRunScreenSetModel != null && this.OriginalWellDisplayMode == WellDisplayMode.RunData)
            {
                // remove the plate run data events
                this.m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification -= this.PlateRunInstrumentData_InstrumentDataClearNotification;
                this.m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged -= this.PlateRunInstrumentData_InstrumentDataChanged;
                this.m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged -= this.PlateRunInstrumentData_InstrumentDataStructureChanged;

                //add the events for plate run instrument data
                this.m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification += this.PlateRunInstrumentData_InstrumentDataClearNotification;
                this.m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged += this.PlateRunInstrumentData_InstrumentDataChanged;
                this.m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged += this.PlateRunInstrumentData_InstrumentDataStructureChanged;
            }
        }

        /// <summary>
        /// Dispatches protocol property changes by literal property-name strings, so renaming a
        /// property on the model silently disables its branch.
        /// </summary>
        private void PlateProtocolModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null argument is ignored, and in that case nothing is published.
            if (e == null)
                return;

            if (e.PropertyName == "ReferenceDye")
            {
                // A negative ReferenceDyeIndex means no reference dye, and then every dye falls
                // into the non-reference branch.
                int referenceDyeIndex = PlateProtocolModel.ReferenceDyeIndex;
                foreach (Well well in WellCollection)
                {

                    for (int i = 0; i < well.Dyes.Count; i++)
                    {
                        // The dye at the reference index is flagged. In RunData mode with a single
                        // experiment, or in AnalysisData mode, its visibility follows the dye
                        // filter; in every other mode it is forced visible.
                        if (referenceDyeIndex >= 0 && referenceDyeIndex == i)//well is for reference dye
                        {
                            well.Dyes[referenceDyeIndex].IsReferenceDye = true;
                            if ((OriginalWellDisplayMode == WellDisplayMode.RunData && !IsMultipleExperimentsType) || OriginalWellDisplayMode == WellDisplayMode.AnalysisData)
                            {
                                // Here i equals referenceDyeIndex, so this reads the same dye that
                                // is being updated.
                                well.Dyes[referenceDyeIndex].IsVisible = !m_plateRunFilterPanel.IsDyeFiltered(well.Dyes[i].AssignedDyeName);

                            }
                            else
                            {
                                well.Dyes[referenceDyeIndex].IsVisible = true;
                            }
                        }
                        else  //well is not for reference dye
                        {
                            // Every other dye loses the reference flag. If the well has no type,
                            // the dye is also hidden and the assigned dye name on its optical path
                            // is cleared; wells that have a type keep their dye settings.
                            well.Dyes[i].IsReferenceDye = false;
                            if (string.IsNullOrEmpty(well.WellType))
                            {
                                well.Dyes[i].IsVisible = false;
                                well.Dyes[i].PlateProtocolOpticalPath.AssignedDyeName = null;
                            }
                        }

                    }
                }
            }
            else if (e.PropertyName == "ValueIsAdjusting")
            {
                // A change to ValueIsAdjusting re-runs the replicate validation.
                CheckForReplicateError();
            }
            else if (e.PropertyName == "MouseOverWellIndex")
            {
                this.MouseOverWellIndex = PlateProtocolModel.MouseOverWellIndex;
            }
            else if (e.PropertyName == "ActiveWellIndex")
            {
                // In simple-name batch input, moving the active well moves the sample-name input
                // well. The change is wrapped in one undo action, and the old index is recorded
                // before the setter overwrites it, so undo can restore it.
                if (IsInSimpleNameBatchInputMode)
                {
                    // Without an experiment service, or on a dummy plate setup, no undo entry is
                    // recorded, but the index still moves.
                    if (ExperimentService != null && !IsDummyPlateSetup)
                    {
                        m_experimentService.GetUndoRedoManager(base.Key, "PlateSetup").StartAction();
                        this.NotifyUndoRedo("CurrentSampleNameInputWellIndex", m_currentSampleNameInputWellIndex);
                    }
                    CurrentSampleNameInputWellIndex = PlateProtocolModel.ActiveWellIndex;
                    if (ExperimentService != null && !IsDummyPlateSetup)
                    {
                        m_experimentService.GetUndoRedoManager(base.Key, "PlateSetup").EndAction();
                    }
                }
            }
            // The event is published for every property name, including names that no branch above
            // matched.
            PublishPlateSetupChangedEvent();
        }
        private void PlateProtocolModel_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> e)
        {
            // HRM manual-call changes return at once and publish nothing.
            if (e.IsHRMManulCallChangedEventArgs())
            {
                return;
            }
            else if (OriginalWellDisplayMode == WellDisplayMode.RunData)
            {
                // Run data grids refresh the raw plots for the changed element before anything
                // else.
                UpdateRawDataPlots(e);
            }

            PublishPlateSetupChangedEvent();
            
            // The grid is rebuilt only when its well count differs from the protocol's and the
            // protocol is not empty. For example, with 16 grid wells and 16 protocol wells the
            // handler stops here; if the protocol now has 48 wells, the rebuild runs.
            if (WellCollection.Count == PlateProtocolModel.WellCount || PlateProtocolModel.WellCount == 0)
            {
                return;
            }
            if (m_eventAggregator != null)
            {
                // The minimap is notified by experiment key before the wells are rebuilt.
                m_eventAggregator.GetEvent<UpdateMinimapWellsEvent>().Publish(base.Key);
            }
            
            // Order matters: the well objects are rebuilt first, then the grid, the displayed
            // subset and the header button states.
            UpdateWells();
            RefreshPlateGrid();
            UpdateDisplayWells();
            UpdateHeaderButtonsStates();

            // After a rebuild no well is active and no well is selected, and the event is
            // published a second time to report that state.
            this.PlateProtocolModel.ActiveWellIndex = -1;
            ShallowPlateSelectionModel.DeselectAll(m_includeBoundary);
            PublishPlateSetupChangedEvent();
        }
        #endregion

        #region PlateSelectionModel
        private void ShallowPlateSelectionModel_SelectionChanged(object sender, EventArgs e)
        {
            // Selection events are ignored while the grid's well count differs from the selection
            // model's, for example while the grid is being rebuilt.
            if (this.WellCollection.Count != ShallowPlateSelectionModel.ElementCount)
            {
                return;
            }

            // SelectedWells mirrors the selection only in Default mode, and only when
            // m_ignoreSelectedWells is false.
            if (!m_ignoreSelectedWells && OriginalWellDisplayMode == WellDisplayMode.Default)
            {
                SelectedWells = ShallowPlateSelectionModel.GetSelectedWells();
            }

            UpdateHeaderButtonsStates();
            if (ShallowPlateSelectionModel.IsAnyWellSelected())
            {
                // In batch input mode the active well stays on the current sample-name input well
                // rather than the selection model's active well.
                if (IsInSimpleNameBatchInputMode)
                {
                    SetActiveWellOnShallowSelectionChange(CurrentSampleNameInputWellIndex);
                }
                else
                {
                    SetActiveWellOnShallowSelectionChange(ShallowPlateSelectionModel.GetActiveWell(false));
                }
            }
            else
            {
                // With nothing selected, all wells are deactivated, and the protocol's
                // ActiveWellIndex is reset to -1 when PlateIndex is in range.
                DeactivateAllWells();
                if (m_multiPlateRunScreenSetModel.PlateCount > this.PlateIndex
                    && m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel != null
                    && m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol != null)
                {
                    m_multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.ActiveWellIndex = -1;
                }
            }
            PublishPlateSetupChangedEvent();
        }
        #endregion

        #region PlateRunInstrumentData
        private void PlateRunInstrumentData_InstrumentDataChanged(object sender, InstrumentDataEventArgs e)
        {
            // The grid handles this only in RunData mode.
            if (OriginalWellDisplayMode != WellDisplayMode.RunData)
                return;

            // Only events for the segment, element and element type chosen for the raw data plots
            // are queued; other events only publish.
            if ((e.SegmentIndex == m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentNumber) &&
                (e.SegmentElementIndex == m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementNumber) &&
                (e.SegmentElementType == m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType))
            {
                //This event is fired after the instrument data has changed. The UI receiving thew event looks at the data and updates it's relative data.
                InstrumentDataEventArgs myEventArgs = e;

                var segmentData = m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[myEventArgs.SegmentIndex];
                var segmentElementData = segmentData.SegmentElementData[myEventArgs.SegmentElementIndex];

                // The queue is shared with the worker thread, so every Enqueue and Dequeue is done
                // under this lock.
                lock (m_instrumentDataEventQueue)
                {
                    m_instrumentDataEventQueue.Enqueue(myEventArgs);
                }

                // The worker is created once, on the first matching event, and then reused; its
                // DoWork and RunWorkerCompleted handlers are attached only at creation.
                if (m_updateInstrumentDataChangedWorker == null)
                {
                    m_updateInstrumentDataChangedWorker = new BackgroundWorker();
                    m_updateInstrumentDataChangedWorker.WorkerSupportsCancellation = true;

                    m_updateInstrumentDataChangedWorker.DoWork += UpdateInstrumentDataChangedWorker_DoWork;
                    m_updateInstrumentDataChangedWorker.RunWorkerCompleted += UpdateInstrumentDataChangedWorker_RunWorkerCompleted;
                }
                // If the worker is busy, the event already in the queue is picked up by the
                // running DoWork loop or by the restart in RunWorkerCompleted;
                // m_lastInstrumentDataEvent only records it.
                if (m_updateInstrumentDataChangedWorker.IsBusy)
                {
                    m_lastInstrumentDataEvent = myEventArgs;
                }
                else
                {
                    // The argument is passed, but DoWork ignores it and reads from the queue.
                    m_updateInstrumentDataChangedWorker.RunWorkerAsync(myEventArgs);
                }
            }
            PublishPlateSetupChangedEvent();
        }

        private void UpdateInstrumentDataChangedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop ends as soon as the queue is seen empty; events added afterwards are
            // handled by the restart in RunWorkerCompleted.
            while (m_instrumentDataEventQueue.Count > 0)
            {
                InstrumentDataEventArgs instrumentDataEvent;
                lock (m_instrumentDataEventQueue)
                {
                    instrumentDataEvent = m_instrumentDataEventQueue.Dequeue();
                }
                // Each event is posted to the UI dispatcher at Background priority, so the plot
                // updates run on the UI thread, possibly after this worker has finished. Each
                // posted action captures its own local event.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Conditions are checked again when the posted action runs, because the run
                    // data may have been cleared or emptied since the event was queued.
                    if (instrumentDataEvent == null ||
                        m_plateRunScreenSetModel.PlateRunInstrumentData == null ||
                            m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Count == 0 ||
                                m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[instrumentDataEvent.SegmentIndex] == null)
                        return;

                    var segmentData = m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[instrumentDataEvent.SegmentIndex];
                    var segmentElementData = segmentData.SegmentElementData[instrumentDataEvent.SegmentElementIndex];

                    // The run data for the given cycle, plateau end point and ramp step is updated
                    // first, then the fluorescence range is recomputed.
                    UpdateInstrumentRunData(instrumentDataEvent.SegmentElementType, segmentElementData, instrumentDataEvent.CycleIndex, instrumentDataEvent.PlateauEndPointIndex, instrumentDataEvent.RampStepIndex);
                    UpdateRunDataFluorescenceRange();
                }
            ), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void UpdateInstrumentDataChangedWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Events queued after DoWork's loop ended start a new run; no argument is needed
            // because DoWork reads the queue.
            if (m_instrumentDataEventQueue.Count > 0 && !m_updateInstrumentDataChangedWorker.IsBusy)
            {
                m_updateInstrumentDataChangedWorker.RunWorkerAsync();
            }
        }

        private void PlateRunInstrumentData_InstrumentDataClearNotification(object sender, InstrumentDataClearNotification e)
        {
            // Run data is cleared only when the notification carries this grid's experiment key
            // and the grid is in RunData mode.
            if (e.CurrentExperimenKey == this.Key && OriginalWellDisplayMode == WellDisplayMode.RunData)
            {
                this.ClearRunData();
            }
        }
        private void PlateRunInstrumentData_InstrumentDataStructureChanged(object sender, InstrumentDataStructureChangedEventArgs e)
        {
            if (OriginalWellDisplayMode != WellDisplayMode.RunData)
                return;

            var settings = this.m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel;
            // A value of -1 means no segment or element is chosen for raw data plots, and then
            // nothing is redrawn.
            if (settings.RawDataSegmentNumber != -1 && settings.RawDataSegmentElementNumber != -1)
            {
                UpdateRawDataPlots(settings.RawDataSegmentNumber, settings.RawDataSegmentElementNumber, settings.RawDataSegmentElementType);
            }
        }
        #endregion

        #region FilterModel
        //FilterModel update
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // In AnalysisData mode, an experiment filter that names this plate run only refreshes
            // IsIncludedInAnalysis, publishes, and returns.
            if (OriginalWellDisplayMode == WellDisplayMode.AnalysisData && e.FilterType == FilterType.Experiment)//it is for eplate tab page. current only check if plate is included in analysis.
            {
                if (e.Filter == this.m_plateRunScreenSetModel.Name)
                {
                    RaisePropertyChanged(() => this.IsIncludedInAnalysis);
                    PublishPlateSetupChangedEvent();
                    return;
                }
            }
            // Dye and well filters are mirrored into the filter panel before visibility is
            // reapplied.
            if (m_plateRunFilterPanel != null)
            {
                if (e.FilterType == FilterType.Dye)
                {
                    m_plateRunFilterPanel.SetDyeFilter(e.Filter, e.Enabled);
                }
                else if (e.FilterType == FilterType.Well)
                {
                    m_plateRunFilterPanel.SetWellFilter(e.Filter, e.Enabled);
                }
                else if (e.FilterType == FilterType.Experiment)
                {
                    // Other experiment filters refresh IsIncludedInAnalysis and return without
                    // publishing.
                    RaisePropertyChanged(() => this.IsIncludedInAnalysis);
                    return;
                }

                // Visibility is reapplied for this plate only, unless ForceAll is set; the values
                // come from the analysis model's per-plate filter lists, not from the event.
                if (e.ForceAll || (e.PlateIndex == this.PlateIndex))
                {
                    bool isWellFilter = e.FilterType == FilterType.Well;
                    foreach (Well well in WellCollection)
                    {
                        if (isWellFilter)
                        {
                            // A well is visible unless its type abbreviation is in this plate's
                            // well type filter.
                            well.IsVisible = !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[this.PlateIndex].Contains(well.WellTypeAbbreviation);
                        }
                        else
                        {
                            // Any filter type other than well reaches this branch and recomputes
                            // dye visibility; dyes without an assigned name are always hidden.
                            foreach (Dye dye in well.Dyes)
                            {
                                if (!String.IsNullOrEmpty(dye.AssignedDyeName))
                                {
                                    dye.IsVisible = !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[this.PlateIndex].Contains(dye.AssignedDyeName);
                                }
                                else
                                {
                                    dye.IsVisible = false;
                                }
                            }
                        }
                    }
                }
            }
            PublishPlateSetupChangedEvent();
        }
        #endregion

        /// <summary>
        /// Detaches both the direct model subscriptions and the event aggregator subscriptions.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeEvents();
            UnsubscribeEventAggregatorEvents();
        }

        #region AnalysisScreenModel
        private void AnalysisCriteria_ReplicateUsageChanged(object sender, EventArgs e)
        {
            if (OriginalWellDisplayMode == WellDisplayMode.AnalysisData && this.PlateRunScreenSetModel != null
                && this.PlateRunScreenSetModel.AnalysisScreenModel != null && this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                // Mirrors the analysis criteria's UseReplicates flag, only in AnalysisData mode.
                IsReplicatesTreatCollectively = this.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            }
            PublishPlateSetupChangedEvent();
        }
        #endregion

        #region Helper Functions
        private void UpdateRawDataPlotWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // m_updateRunData marks a plot request that arrived while the worker was busy; the
            // worker is restarted once and the flag cleared.
            if (m_updateRunData && !m_updateRawDataPlotWorker.IsBusy)
            {
                m_updateRawDataPlotWorker.RunWorkerAsync();
                m_updateRunData = false;
            }
        }

        private void UpdateRawDataPlotWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread and redraws using the current raw data plot settings,
            // not the settings from when the request was made.
            var settings = m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel;

            UpdateRawDataPlots(settings.RawDataSegmentNumber, settings.RawDataSegmentElementNumber,
                settings.RawDataSegmentElementType);
        }
        #endregion

        #region INotifyAction
        /// <summary>
        /// Handlers are stored in the "m_notifyAction" delegate, which NotifyUndoRedo invokes with the property
        /// name and its old value.
        /// </summary>
        public event EventHandler<NotifyActionEventArgs> NotifyAction
        {
            // Handlers are combined into the m_notifyAction delegate.
            add { m_notifyAction += value; }
            remove { m_notifyAction -= value; }
        }
        private void NotifyUndoRedo(string propertyName, object oldValue)
        {
            // Nothing is raised when there are no subscribers.
            if (this.m_notifyAction != null)
            {
                this.m_notifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }
        #endregion

        #region IUndoRedoNotification Region

        /// <summary>
        /// Register and Unregister have empty bodies.
        /// </summary>
        public void Register()
        {
        }

        public void Unregister()
        {
        }
        #endregion

        #region Property Change
        private void Well_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // During undo or redo, a change to well type, replicate index or custom name refreshes
            // dye selection, re-checks replicates and then refreshes wells per replicate set, in
            // that order.
            if (m_isPerformingUndoRedo && (e.PropertyName == "WellType" || e.PropertyName == "ReplicateIndex"
                || e.PropertyName == "CustomWellName"))
            {

                EventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Publish(new KeyValuePair<string, string>(base.Key, "UpdateWellDyeSelection"));

                CheckForReplicateError();

                EventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Publish(new KeyValuePair<string, string>(base.Key, "WellPerReplicateSet"));
            }
            PublishPlateSetupChangedEvent();
        }
        private void Well_DyePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // During undo or redo, each dye property maps to its own UI refresh message; outside
            // undo or redo only the plate setup change is published.
            if (m_isPerformingUndoRedo && (e.PropertyName == "IsVisible"
                || e.PropertyName == "AssignedDyeName"))
            {

                EventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Publish(new KeyValuePair<string, string>(base.Key, "UpdateWellDyeSelection"));
            }

            if (m_isPerformingUndoRedo && e.PropertyName == "IsReferenceDye")
            {
                EventAggregator.GetEvent<UpdateReferenceListEvent>().Publish(new KeyValuePair<string, string>(base.Key, null));
            }
            if (m_isPerformingUndoRedo && e.PropertyName == "NormalizerDyeIndex")
            {
                EventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Publish(new KeyValuePair<string, string>(base.Key, "SelectedNormalizerDye"));
            }
            if (m_isPerformingUndoRedo && e.PropertyName == "IsInitialQuantityAssigned")
            {
                EventAggregator.GetEvent<UpdateUIOnUndoRedoEvent>().Publish(new KeyValuePair<string, string>(base.Key, "UpdatePlateSettingStandardQuantity"));
            }
            PublishPlateSetupChangedEvent();

        }
        #endregion 


        #region Page Behavior

        private void AddImagesToPowerPoint(object n)
        {
            try
            {
                // The whole slide setup is skipped when no PowerPoint service is available.
                if (PowerPointService != null)
                {
                    // The image counter is reset and images are gathered onto one consolidated
                    // slide.
                    PowerPointService.ResetImageAmount();
                    PowerPointService.AddConsolidatedSlide = true;
                    // The title uses the saved file name for this key if one exists, and otherwise
                    // the selected experiment name.
                    PowerPointService.Title = String.Format("{0}: {1}", LocalizationManager.GetLocalizedString("ExperimentName"), m_experimentService.SavedFileName.ContainsKey(Key) ? Path.GetFileName(m_experimentService.SavedFileName[Key]) : m_experimentService.SelectedExperimentName);

                    var runDateAndTime = new StringBuilder();

                    // The instrument run time is the default, but a start time other than MinValue
                    // from the experiment replaces it; if neither is set, the date line stays
                    // empty.
                    var startTime = m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime;
                    DateTime analysisStartTime = (m_plateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.GetStartTime();
                    if (analysisStartTime != DateTime.MinValue)
                    {
                        startTime = analysisStartTime;
                    }
                    if (startTime != default(DateTime))
                    {
                        runDateAndTime.Append(LocalizationManager.RunDate);
                        runDateAndTime.Append(": ");
                        // Formatted with the en-US culture, so month names are the same whatever
                        // the UI culture.
                        runDateAndTime.Append(startTime.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture));
                    }
                    PowerPointService.Date = runDateAndTime.ToString();

                    PowerPointService.ListOfSlidesWithoutHeaderFooter = null;
                    PowerPointService.IsShowHeaderLine = true;
                    PowerPointService.SlideTemplate = TemplateOption.Narrow;
                    // Instrument details come from the first plate of this grid's experiment,
                    // while the experiment type comes from the currently selected experiment key.
                    if (m_experimentContainer.GetExperiment(Key) != null)
                    {
                        SinglePlateRunScreenSetModel model = (m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel)[0];
                        if (!String.IsNullOrEmpty(model.ExperimentInfo.Instrument.Name))
                        {
                            PowerPointService.InstrumentName = String.Format("{0}{1}", LocalizationManager.InstrumentNameColon, model.ExperimentInfo.Instrument.Name);
                        }
                        else
                        {
                            PowerPointService.InstrumentName = String.Empty;
                        }
                        PowerPointService.InstrumentType = String.Format("{0}{1}", LocalizationManager.InstrumentTypeColon, LocalizationManager.ApplicationName);
                        var ppServiceModel = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey)
                                                    as MultiPlateRunScreenSetModel;
                        PowerPointService.ExperimentType = String.Format("{0}{1}", LocalizationManager.ExperimentTypeColon, ApplicationConfigurations.GetExperimentType(ppServiceModel));
                    }

                    // The database host line is added only in compliance mode.
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        PowerPointService.DatabaseHost = String.Format("{0}{1}", LocalizationManager.DatabaseHostColon, m_accessControlService.DatabaseInfo.Host);
                    }

                    // Order matters: the image count request goes out before CreateNewInstance,
                    // and generation starts after it; both are keyed by experiment, screen and
                    // plate index.
                    m_eventAggregator.GetEvent<ReportImageAmountEvent>().Publish(new PlotInfo() { Key = Key, MajorScreen = m_majorScreen, PlotKey = PlateIndex.ToString() });

                    PowerPointService.CreateNewInstance();
                    m_eventAggregator.GetEvent<GenerateImageEvent>().Publish(new PlotInfo() { Key = Key, MajorScreen = m_majorScreen, PlotKey = PlateIndex.ToString() });
                }
            }
            catch (COMException)
            {
                // A COM failure shows a localized message; the default action is a message box,
                // created on first use.
                if (this.ShowErrorMessageAction == null)
                {
                    this.ShowErrorMessageAction = (message) =>
                    {
                        ExtensionsMethod.ShowErrorMessageBox(null, message);
                    };
                }
                ShowErrorMessageAction(LocalizationManager.GetLocalizedString("UnableToGeneratePowerPointReport"));
            }
            catch (Exception ex)
            {
                // Any other failure shows the exception's own message through the same action.
                if (this.ShowErrorMessageAction == null)
                {
                    this.ShowErrorMessageAction = (message) =>
                    {
                        ExtensionsMethod.ShowErrorMessageBox(null, message);
                    };
                }
                ShowErrorMessageAction(ex.Message);
            }
        }


        #endregion Page Behavior 


        /// <summary>
        /// Threshold result changes refresh Cq on the analysis criteria page.
        /// </summary>
        private void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            UpdateCqInAnalysisCriteriaPage();
        }

        /// <summary>
        /// Term setting changes follow the same refresh path as threshold result changes.
        /// </summary>
        private void FluorescenseTerm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCqInAnalysisCriteriaPage();
        }
    }
  }
