/*
 * Maintains the well grid of a plate setup screen. It rebuilds the Well view-model collection from
 * the plate protocol model, sizes the grid and its row and column header buttons for the zoom
 * mode, and keeps well selection, the active well and header-button states in step with the
 * shallow plate selection model. Mouse points in the grid container are turned into well indices,
 * and the mouse-down and mouse-up wells are remembered so later calls can select, toggle or number
 * the block between them as replicates. Instrument run data is fed into each well's dyes, either
 * one reading at a time or a whole segment element at once, and a shared fluorescence range is
 * kept that every well uses for drawing. Header clicks and replicate numbering are each wrapped in
 * StartAction/EndAction on the plate setup undo/redo manager so that each counts as one undo step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Color = System.Windows.Media.Color;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;
using Point = System.Windows.Point;
using DMColor = System.Drawing.Color;
using Agilent.AriaMx.Model;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class PlateSetupGridViewModel : PlateSetupGridBase, IAddPowerPointSlide, INotifyAction
    {
        #region Public functions

        /// <summary>
        /// Returns true as soon as any selected well has an optical path whose initial quantity is
        /// a number rather than NaN. It returns false when no protocol is loaded, nothing is
        /// selected, or every quantity is NaN.
        /// </summary>
        private bool IsStandardQuantityNotNull()
        {
            if (PlateSetupScreenModel.PlateProtocol == null) return false;

            IntegerVector selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            foreach (int i in selectedWells)
            {
                // Wells without an optical path list are skipped rather than ending the search.
                if (PlateSetupScreenModel.PlateProtocol[i].OpticalPathList!=null)
                {
                    foreach (IPlateProtocolOpticalPath path in PlateSetupScreenModel.PlateProtocol[i].OpticalPathList)
                    {
                        if (!Double.IsNaN(path.InitialQuantity))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true once any selected well has a replicate index other than -1, the value this
        /// code treats as unassigned. It returns false when no protocol is loaded or nothing is
        /// selected.
        /// </summary>
        private bool IsReplicateNumberAssigned()
        {
            if (PlateSetupScreenModel.PlateProtocol == null) return false;

            IntegerVector selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            foreach (int i in selectedWells)
            {
                if (PlateSetupScreenModel.PlateProtocol[i].ReplicateIndex != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a checked button, the selection is first cleared unless Ctrl is held, so a plain
        /// click selects only that row and Ctrl+click adds the row to the selection. An unchecked
        /// button removes the row. Afterwards the active well is moved back inside the selection.
        /// </summary>
        private void OnRowHeaderButtonClicked(int buttonNumber, bool isChecked)
        {
            if (WellSelectionDisabled || ShallowPlateSelectionModel == null) return;
            // The clear and the select are grouped into one undo action, as the arrow keys group
            // theirs. A dummy plate setup records no action, as the SelectedWells setter.
            if (!this.m_isDummyPlateSetup)
            {
                m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").StartAction();
            }
            if (isChecked)
            {
                if (IsCtrlKeyPress == false)
                {
                    // SetBlock over the whole grid with false clears every well.
                    ShallowPlateSelectionModel.SetBlock(0, 0, ShallowPlateSelectionModel.RowCount - 1,
                        ShallowPlateSelectionModel.ColumnCount - 1, false);
                }

                // The same m_includeBoundary flag is passed to every selection-model call in this
                // file, so selecting, deselecting and the header checks all agree on it.
                ShallowPlateSelectionModel.SelectRow(buttonNumber, m_includeBoundary);
            }
            else
            {
                ShallowPlateSelectionModel.DeselectRow(buttonNumber, m_includeBoundary);
            }

            // This runs before EndAction so that any active-well change falls inside the same undo
            // action.
            SetActiveWellOnShallowSelectionChange(PlateSetupScreenModel.PlateProtocol.ActiveWellIndex);
            if (!this.m_isDummyPlateSetup)
            {
                m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
            }
        }

        /// <summary>
        /// Mirrors the row handler for columns. A plain click replaces the selection with the
        /// column, Ctrl+click adds it, and unchecking removes it, all as one undo action unless
        /// this is a dummy setup.
        /// </summary>
        private void OnColumnHeaderButtonClicked(int buttonNumber, bool isChecked)
        {
            if (WellSelectionDisabled || ShallowPlateSelectionModel == null) return;
            if (!this.m_isDummyPlateSetup)
            {
                m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").StartAction();
            }
            if (isChecked)
            {
                if (IsCtrlKeyPress == false)
                {
                    ShallowPlateSelectionModel.SetBlock(0, 0, ShallowPlateSelectionModel.RowCount - 1,
                        ShallowPlateSelectionModel.ColumnCount - 1, false);
                }

                ShallowPlateSelectionModel.SelectColumn(buttonNumber, m_includeBoundary);
            }
            else
            {
                ShallowPlateSelectionModel.DeselectColumn(buttonNumber, m_includeBoundary);
            }

            SetActiveWellOnShallowSelectionChange(PlateSetupScreenModel.PlateProtocol.ActiveWellIndex);
            if (!this.m_isDummyPlateSetup)
            {
                m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
            }
        }

        /// <summary>
        /// Keeps the active well inside the selection. If the given well is selected it becomes
        /// active; otherwise the lowest-index selected well does. For example, with wells 5 and 9
        /// selected and 2 passed in, well 5 becomes active. A negative index, or an empty
        /// selection, leaves everything unchanged. Both the protocol's ActiveWellIndex and the
        /// Well.IsActive flags are updated, so exactly one well shows as active.
        /// </summary>
        internal void SetActiveWellOnShallowSelectionChange(int activeWellIndex)
        {
            if (activeWellIndex < 0) return;
            if (!PlateSetupScreenModel.ShallowPlateSelection[activeWellIndex])
            {
                for (int i = 0; i < PlateSetupScreenModel.ShallowPlateSelection.ElementCount; i++)
                {
                    if (PlateSetupScreenModel.ShallowPlateSelection[i])
                    {
                        PlateSetupScreenModel.PlateProtocol.ActiveWellIndex = i;
                        // Other wells' IsActive flags are cleared first so that only well i stays
                        // marked.
                        DeactivateAllWells();
                        WellCollection[i].IsActive = true;
                        return;
                    }
                }
                return;
            }

            PlateSetupScreenModel.PlateProtocol.ActiveWellIndex = activeWellIndex;
            DeactivateAllWells();
            WellCollection[activeWellIndex].IsActive = true;
        }

        private void RefreshRowHeaderButtons()
        {
            // Row captions are letters offset from 'A' by the boundary's start row. For example, a
            // start row index of 2 with 4 rows gives C, D, E and F.
            int startRowbyteChar = 'A' + m_boundary.StartRowBoundIndex;
            GenericPlateHeaderButtonInfo[] rowHeadInfo = new GenericPlateHeaderButtonInfo[Rows];
            // The loop variable is a char, so ToString yields the letter itself.
            for (char i = (char)startRowbyteChar; i <= startRowbyteChar + Rows - 1; i++)
            {
                rowHeadInfo[i - startRowbyteChar] = new GenericPlateHeaderButtonInfo();
                rowHeadInfo[i - startRowbyteChar].Caption = i.ToString();
                rowHeadInfo[i - startRowbyteChar].CaptionTooltip =
                    string.Format(LocalizationManager.GetLocalizedString("SelectRowTooltip"), i.ToString());
            }
            // A new array is assigned and announced, so bindings pick up the replaced captions.
            RowHeaderButtonsInfo = rowHeadInfo;
            RaisePropertyChanged(() => RowHeaderButtonsInfo);
        }

        private void RefreshColumnHeaderButtons()
        {
            // Column captions are 1-based numbers offset by the boundary's start column. For
            // example, a start index of 3 with 6 columns gives 4 through 9.
            int colNum = 1 + m_boundary.StartColumnBoundIndex;
            GenericPlateHeaderButtonInfo[] colHeadInfo = new GenericPlateHeaderButtonInfo[Columns];
            for (int i = colNum; i <= Columns + colNum - 1; i++)
            {
                colHeadInfo[i - colNum] = new GenericPlateHeaderButtonInfo();
                colHeadInfo[i - colNum].Caption = i.ToString();
                colHeadInfo[i - colNum].CaptionTooltip =
                    string.Format(LocalizationManager.GetLocalizedString("SelectColumnTooltip"), i.ToString());
            }
            ColumnHeaderButtonsInfo = colHeadInfo;
            // The grid lays the wells out in as many columns as the headers.
            RaisePropertyChanged(() => Columns);
            RaisePropertyChanged(() => ColumnHeaderButtonsInfo);
        }

        /// <summary>
        /// Old wells are unsubscribed from their events before the collection is emptied. One Well
        /// is then built per protocol well, and each of its dyes is flagged as reference or
        /// normalizer dye and given a visibility. When run data is shown, each well also receives
        /// the current axis range, protocol type and segment element. WellCollection is announced
        /// once, after all wells exist.
        /// </summary>
        private void UpdateWells()
        {
            if (m_wellsCollection != null)
            {
                foreach (Well well in m_wellsCollection)
                {
                    well.UnsubscribeEvents();
                }
            }

            m_wellsCollection.Clear();
            // A 384-well plate always shows well type only; other plate sizes use the original
            // display mode.
            DisplayMode = PlateProtocolModel.WellCount == 384 ? WellDisplayMode.WellTypeOnly:m_originalWellDisplayMode;
            int referenceDyeIndex = PlateProtocolModel.ReferenceDyeIndex;
            for (int i = 0; i < PlateProtocolModel.WellCount; i++)
            {


                // Every Well gets the same filter panel, so its own visibility checks use the run
                // screen's dye filter.
                m_wellsCollection.Add(new Well(PlateProtocolModel[i], DisplayMode, i,
                    PlateProtocolModel.DefaultOpticalPathList, PlateProtocolModel.AriaMxDyeConfiguration){ PlateRunFilterPanel= m_plateRunFilterPanel});

                for (int j = 0; j < m_wellsCollection[i].Dyes.Count; j++)
                {
                    // The reference dye follows the dye filter only when a filter panel exists and
                    // the view shows analysis or run data; in every other case it is visible.
                    if (referenceDyeIndex >= 0 && referenceDyeIndex == j)
                    {
                        if (m_plateRunFilterPanel != null)
                        {
                            if (m_originalWellDisplayMode == WellDisplayMode.AnalysisData ||
                                m_originalWellDisplayMode == WellDisplayMode.RunData)
                            {
                                m_wellsCollection[i].Dyes[referenceDyeIndex].IsVisible =
                                    !m_plateRunFilterPanel.IsDyeFiltered(m_wellsCollection[i].Dyes[referenceDyeIndex]
                                        .AssignedDyeName);

                            }else
                                m_wellsCollection[i].Dyes[referenceDyeIndex].IsVisible = true;
                        }
                        else
                            m_wellsCollection[i].Dyes[referenceDyeIndex].IsVisible = true;

                        m_wellsCollection[i].Dyes[referenceDyeIndex].IsReferenceDye = true;
                    }
                    else
                    {
                        // Each non-reference dye has its flag cleared explicitly, so only the dye
                        // at referenceDyeIndex is marked.
                        m_wellsCollection[i].Dyes[j].IsReferenceDye = false;
                    }

                    // Normalizing probes get the same visibility rule as the reference dye. A dye
                    // can be flagged as both reference and normalizer.
                    if (PlateProtocolModel[i].IsNormalizingProbe(j))
                    {
                        if (m_plateRunFilterPanel != null)
                        {
                            if (m_originalWellDisplayMode == WellDisplayMode.AnalysisData ||
                                m_originalWellDisplayMode == WellDisplayMode.RunData)
                            {
                                m_wellsCollection[i].Dyes[j].IsVisible =
                                    !m_plateRunFilterPanel.IsDyeFiltered(m_wellsCollection[i].Dyes[j]
                                        .AssignedDyeName);
                            }
                            else
                                m_wellsCollection[i].Dyes[j].IsVisible = true;
                        }
                        else
                            m_wellsCollection[i].Dyes[j].IsVisible = true;

                        m_wellsCollection[i].Dyes[j].IsNormalizerDye = true;
                    }
                    else
                        m_wellsCollection[i].Dyes[j].IsNormalizerDye = false;
                }

                // Run data wells need the shared axis range, fluorescence range and segment
                // element to place their points; other modes do not set them here.
                if (OriginalWellDisplayMode == WellDisplayMode.RunData)
                {
                    m_wellsCollection[i].RunDataMinX = RunDataMinX;
                    m_wellsCollection[i].RunDataMaxX = RunDataMaxX;
                    m_wellsCollection[i].RunDataMinFluorescenceValue = RunDataMinFluorescenceValue;
                    m_wellsCollection[i].RunDataMaxFluorescenceValue = RunDataMaxFluorescenceValue;
                    m_wellsCollection[i].CurrentProtocolType = CurrentProtocolType;
                    m_wellsCollection[i].RunDataSelectedSegmentElement = SelectedSegmentElementTypeForRunData;
                }
            }
            RaisePropertyChanged(() => WellCollection);
        }

        /// <summary>
        /// Every well is first reset to the original display mode. Then the grid size is set from
        /// the zoom mode, and both header rows are rebuilt so their counts match Rows and Columns.
        /// Only the 24-well block zoom switches wells to the zoomed path display, and any other
        /// zoom value uses the plate's own size.
        /// </summary>
        private void RefreshPlateGrid()
        {
            foreach (Well well in WellCollection)
            {
                well.DisplayMode = OriginalWellDisplayMode;
            }

            switch (PlateDisplayZoomMode)
            {
                case ZoomModes.Block_24Wells:
                    Rows = 4;
                    Columns = 6;

                    foreach (Well well in WellCollection)
                    {
                        well.DisplayMode = WellDisplayMode.ZoomPathData;
                    }

                    break;
                case ZoomModes.Block_48Wells:
                    Rows = 6;
                    Columns = 8;
                    break;
                case ZoomModes.Block_96Wells:
                    Rows = 8;
                    Columns = 12;
                    break;
                case ZoomModes.Block_384Wells:
                    Rows = 16;
                    Columns = 24;
                    break;
                default:
                    Rows = PlateProtocolModel.RowCount;
                    Columns = PlateProtocolModel.ColumnCount;
                    break;
            }
            RefreshRowHeaderButtons();
            RefreshColumnHeaderButtons();
        }

        /// <summary>
        /// Adds one reading per dye of each typed well. For a plateau it reads the fluorescence at
        /// plateauEndPointIndex and cycle. For a ramp it reads the temperature and fluorescence at
        /// rampStepIndex, skipping a step whose melt temperature is already stored. The wait handle
        /// is reset for the whole pass, so anything waiting on it blocks until all wells are
        /// updated.
        /// </summary>
        public void UpdateInstrumentRunData(SegmentElement selectedSegmentElement, ISegmentElementData selectedSegmentElementData,
             int cycle, int plateauEndPointIndex, int rampStepIndex)
        {

            m_waitUpdateInstrumentRunData.Reset();
            for (int wellIndex = 0; wellIndex < PlateProtocolModel.ElementCount; wellIndex++)
            {
                // The scan stops once the well index reaches the number of wells in the element
                // data.
                if (selectedSegmentElementData.WellData.Count <= wellIndex)
                {
                    break;
                }

                // Wells with no well type are treated as empty and receive no data.
                if (!string.IsNullOrEmpty(WellCollection[wellIndex].WellType))
                {
                    for (int pathIndex = 0; pathIndex < m_plateProtocolModel.OpticalPathCount; pathIndex++)
                    {
                        // A path is used only when the element data holds this well, its path data
                        // reaches this index, and the dye has an assigned name.
                        if (selectedSegmentElementData.WellData.ContainsKey(wellIndex) &&
                            selectedSegmentElementData.WellData[wellIndex] != null &&
                            selectedSegmentElementData.WellData[wellIndex].PathData.Count > pathIndex &&
                            !string.IsNullOrEmpty(WellCollection[wellIndex].Dyes[pathIndex].AssignedDyeName))
                        {
                            double fluorescentValue=0;
                            Dye dye = WellCollection[wellIndex].Dyes[pathIndex];
                            if (selectedSegmentElement == SegmentElement.Plateau)
                            {
                                fluorescentValue = selectedSegmentElementData.WellData[wellIndex].PathData[pathIndex].PlateauStepData[plateauEndPointIndex].FluorescentStepData[cycle].FluorescentValue;
                                WellCollection[wellIndex].Dyes[pathIndex].AddFluorescenceValue(fluorescentValue, cycle);
                                // For plateau data the x value passed is the cycle number. For
                                // ramp data below it is the temperature, marked by the final true
                                // argument.
                                WellCollection[wellIndex].UpdateFluorescencePoints(pathIndex, cycle, fluorescentValue, false);
                            }
                            else if (selectedSegmentElement == SegmentElement.Ramp &&
                                !WellCollection[wellIndex].Dyes[pathIndex].MeltTemperatureValues.HaveDataAt(rampStepIndex))
                            {
                                FluorescentData fluorescentData =
                                    selectedSegmentElementData.WellData[wellIndex].PathData[pathIndex].RampMeltStepData[rampStepIndex].FluorescentStepData[cycle];
                                dye.AddMeltTemperatureValue(fluorescentData.Temperature, rampStepIndex);                       
                                dye.AddFluorescenceValue(fluorescentData.FluorescentValue, rampStepIndex);
                                WellCollection[wellIndex].UpdateFluorescencePoints(pathIndex, fluorescentData.Temperature, fluorescentData.FluorescentValue,true);
                            }
                        }
                        
                    }
                }
            }
            m_waitUpdateInstrumentRunData.Set();
        }

        /// <summary>
        /// Reloads every well's plot from stored instrument data for one segment and segment
        /// element. Each dye's fluorescence values are emptied and then refilled, either with the
        /// plateau cycle values or with all ramp melt readings in order, and each well's points are
        /// redrawn. The shared fluorescence range is recomputed afterwards, even when the segment
        /// or element was not found.
        /// </summary>
        public void UpdateRawDataPlots(int segmentNumber, int segmentElementNumber,SegmentElement segmentElementType)
        {

            // Negative numbers, or a segment or element that is missing from the run data, skip
            // the reload.
            if (segmentNumber >= 0 && segmentElementNumber >= 0 &&
                m_plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.TryGetValue(segmentNumber, out SegmentData segmentData) &&
                segmentData.SegmentElementData.TryGetValue(segmentElementNumber, out SegmentElementData segmentElementData) &&
                segmentElementData != null && segmentElementData.WellData != null)
            {
                foreach (int wellIndex in segmentElementData.WellData.Keys)
                {
                    if (!string.IsNullOrEmpty(WellCollection[wellIndex].WellType) && segmentElementData.WellData[wellIndex].PathData != null)
                    {
                        foreach (int pathIndex in segmentElementData.WellData[wellIndex].PathData.Keys)
                        {
                            //Clear FluorescenceValues before inserting them
                            if (WellCollection[wellIndex].Dyes[pathIndex].FluorescenceValues != null &&
                                WellCollection[wellIndex].Dyes[pathIndex].FluorescenceValues.ElementCount > 0)
                            {
                                // The count is read once because each Remove shrinks the vector;
                                // the loop removes every value.
                                int elementCount = WellCollection[wellIndex].Dyes[pathIndex].FluorescenceValues.ElementCount;
                                for (int i = 0; i < elementCount; i++)
                                {
                                    WellCollection[wellIndex].Dyes[pathIndex].FluorescenceValues.Remove();
                                }
                            }

                            if (!string.IsNullOrEmpty(WellCollection[wellIndex].Dyes[pathIndex].AssignedDyeName))
                            {
                                if (segmentElementType == SegmentElement.Plateau)
                                {
                                    IDoubleVector fluorescentValues = segmentElementData.WellData[wellIndex].PathData[pathIndex].GetPlateauCycleValues();

                                    if (fluorescentValues != null)
                                    {
                                        for (int i = 0; i < fluorescentValues.Length; i++)
                                        {
                                            // Plateau values are stored by cycle index, starting
                                            // at 0.
                                            WellCollection[wellIndex].Dyes[pathIndex].AddFluorescenceValue(fluorescentValues[i], i);
                                        }
                                    }
                                }
                                //update melt temperature and the corresponding FluorescenceValues
                                else if (segmentElementType == SegmentElement.Ramp)
                                {
                                    // count runs across all ramp steps and all their readings, so
                                    // melt temperatures and fluorescence values sit at matching
                                    // positions. For example, two steps of three readings fill
                                    // positions 0 to 5.
                                    int count = 0;
                                    foreach (KeyValuePair<int, StepData> stepKeyValuePair in segmentElementData.WellData[wellIndex].PathData[pathIndex].
                                        RampMeltStepData)
                                    {
                                        foreach (KeyValuePair<int, FluorescentData> dataKeyValuePair in
                                            stepKeyValuePair.Value.FluorescentStepData)
                                        {
                                            WellCollection[wellIndex].Dyes[pathIndex].
                                                MeltTemperatureValues.Insert(count, dataKeyValuePair.Value.Temperature);
                                            WellCollection[wellIndex].Dyes[pathIndex].
                                                AddFluorescenceValue(dataKeyValuePair.Value.FluorescentValue, count);
                                            count++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Every well in the element data is redrawn, including wells or dyes that were
                    // skipped above.
                    WellCollection[wellIndex].UpdateFluorescencePoints();
                }
            }
            UpdateRunDataFluorescenceRange();
        }

        /// <summary>
        /// Sets the run data fluorescence range to the smallest and largest reading the wells hold
        /// (those of the shown segment element), and passes it to the wells and redraws them when
        /// it changes.
        /// </summary>
        private void UpdateRunDataFluorescenceRange()
        {
            // NaN entries are left out, so the range covers real readings only; with none left,
            // the range keeps its previous values.
            var readings = WellCollection.SelectMany(well => well.Dyes).SelectMany(dye => dye.FluorescenceValues.Data).Where(value => !double.IsNaN(value)).ToList();
            if (readings.Count == 0)
            {
                return;
            }
            // The range is widened to whole numbers. For example, readings from 12.3 to 870.6 give
            // 12 and 871.
            int min = (int)System.Math.Floor(readings.Min());
            int max = (int)System.Math.Ceiling(readings.Max());
            // Wells are updated and redrawn only when the rounded range actually changes.
            if (RunDataMinFluorescenceValue != min || RunDataMaxFluorescenceValue != max)
            {
                RunDataMinFluorescenceValue = min;
                RunDataMaxFluorescenceValue = max;

                for (int i = 0; i < WellCollection.Count; ++i)
                {
                    WellCollection[i].RunDataMinFluorescenceValue = RunDataMinFluorescenceValue;
                    WellCollection[i].RunDataMaxFluorescenceValue = RunDataMaxFluorescenceValue;
                    WellCollection[i].UpdateFluorescencePoints();
                }
            }
        }

        /// <summary>
        /// Every dye's fluorescence values are emptied and each well is redrawn. If the segment
        /// element type or the x range differs from the stored values, the new values are stored,
        /// copied to every well, and the wells are redrawn again. The emptied values are refilled
        /// by later calls such as UpdateRawDataPlots.
        /// </summary>
        public void SetSelectedDataMarker(SegmentElement selectedSegmentElementType, double minX, double maxX)
        {
            foreach (Well well in WellCollection)
            {
                foreach (Dye dye in well.Dyes)
                {
                    dye.FluorescenceValues.Clear();
                }
                well.UpdateFluorescencePoints();
            }

            if (SelectedSegmentElementTypeForRunData != selectedSegmentElementType ||
                RunDataMinX != minX || RunDataMaxX != maxX)
            {
                SelectedSegmentElementTypeForRunData = selectedSegmentElementType;
                RunDataMinX = minX;
                RunDataMaxX = maxX;

                for (int i = 0; i < WellCollection.Count; ++i)
                {
                    WellCollection[i].RunDataSelectedSegmentElement = SelectedSegmentElementTypeForRunData;
                    WellCollection[i].RunDataMinX = RunDataMinX;
                    WellCollection[i].RunDataMaxX = RunDataMaxX;
                    WellCollection[i].UpdateFluorescencePoints();
                }
            }
        }

        public void SetWellVisibility(bool isVisible)
        {
            foreach (Well well in WellCollection)
            {
                well.SetWellVisibility(isVisible);
            }
        }

        /// <summary>
        /// The pending instrument data event queue is emptied together with each well's run data.
        /// </summary>
        private void ClearRunData()
        {
            m_instrumentDataEventQueue.Clear();

            foreach (Well well in WellCollection)
            {
                well.ClearRunData();
            }                      
        }

        /// <summary>
        /// Copies the selection model's flags onto the wells' IsSelected, then sets the checked
        /// state of every row and column header button and the all-wells flag. Nothing happens
        /// without a selection model or without wells.
        /// </summary>
        public void UpdateHeaderButtonsStates()
        {
            if (ShallowPlateSelectionModel == null) return;

            if (m_wellsCollection == null || m_wellsCollection.Count == 0) return;

            // Width times Height covers every element of the selection model, and the well
            // collection is indexed with the same values.
            for (int i = 0; i < ShallowPlateSelectionModel.Width * ShallowPlateSelectionModel.Height; i++)
            {
                m_wellsCollection[i].IsSelected = ShallowPlateSelectionModel[i];
            }

            CheckRowHeaderButtons();
            CheckColumnHeaderButtons();

            IsAllWellsSelected = ShallowPlateSelectionModel.IsAllSelected(m_includeBoundary);
        }

        /// <summary>
        /// Loops over Rows, so RowHeaderButtonsInfo must already be built for the current grid size
        /// by RefreshRowHeaderButtons.
        /// </summary>
        private void CheckRowHeaderButtons()
        {
            if (ShallowPlateSelectionModel == null) return;
            for (int i = 0; i < Rows; i++)
            {
                RowHeaderButtonsInfo[i].AllItemsSelected = ShallowPlateSelectionModel.IsRowSelected(i, m_includeBoundary);
            }
        }

        private void CheckColumnHeaderButtons()
        {
            if (ShallowPlateSelectionModel == null) return;
            // Loops over Columns, so ColumnHeaderButtonsInfo must match the size set by
            // RefreshColumnHeaderButtons.
            for (int i = 0; i < Columns; i++)
            {
                ColumnHeaderButtonsInfo[i].AllItemsSelected = ShallowPlateSelectionModel.IsColumnSelected(i, m_includeBoundary);
            }
        }

        public void DeactivateAllWells()
        {
            foreach (Well well in WellCollection)
            {
                well.IsActive = false;
            }
        }

        /// <summary>
        /// Returns the index of the first well with IsActive set, or -1 when none is active.
        /// </summary>
        public int GetActiveWell()
        {
            for (int i = 0; i < WellCollection.Count; i++)
            {
                if (WellCollection[i].IsActive)
                {
                    return i;
                }
            }
            return -1;
        }
        public void ClearSelection()
        {
            // While well selection is disabled the current selection is left untouched.
            if (m_wellSelectionDisabled)
            {
                return;
            }

            if (ShallowPlateSelectionModel != null)
            {
                ShallowPlateSelectionModel.DeselectAll(m_includeBoundary);
            }
        }

        /// <summary>
        /// Maps a point in the grid container to a well index. The container is split into equal
        /// cells and each coordinate is rounded up to a 1-based column or row. For example, with 12
        /// columns in a 600-wide container, x = 130 gives ceiling(2.6) = 3. The index is row-major
        /// over the selection model's full column count, so column 3 of row 2 on a 12-column plate
        /// gives (2-1)*12+3-1 = 14. Without a selection model the result is -1.
        /// </summary>
        public int GetWellIndex(Point point, double containerHeight, double containerWidth, ShallowPlateBoundary boundary)
        {
            if (m_shallowPlateSelectionModel == null) return -1;

            int columnNum;
            int rowNum;
            int colOffset;
            int rowOffset;

            // The audit trail view lays out only the boundary's rows and columns, so their counts
            // divide the container and the boundary start is added back to reach plate
            // coordinates.
            if (OriginalWellDisplayMode == WellDisplayMode.PlateRunAuditTrail)
            {
                columnNum = boundary.EndColumnBoundIndex - boundary.StartColumnBoundIndex+1;
                rowNum = boundary.EndRowBoundIndex - boundary.StartRowBoundIndex+1;
                colOffset = boundary.StartColumnBoundIndex;
                rowOffset = boundary.StartRowBoundIndex;
            }
            else
            {
                columnNum = m_shallowPlateSelectionModel.ColumnCount;
                rowNum = m_shallowPlateSelectionModel.RowCount;
                colOffset = 0;
                rowOffset = 0;
            }

            int columnNumber = (int)System.Math.Ceiling(point.X * columnNum / containerWidth) + colOffset;
            int rowNumber = (int)System.Math.Ceiling(point.Y * rowNum / containerHeight) + rowOffset;

            return ((rowNumber - 1) * ShallowPlateSelectionModel.ColumnCount) + columnNumber - 1;
        }

        /// <summary>
        /// Sets the replicate index to nextReplicate on each well whose 1-based (column, row)
        /// position lies in the rectangle spanned by the start and end wells and whose well type is
        /// not null. It returns whether any well changed. Rect.Contains includes the edges, so both
        /// corner wells count.
        /// </summary>
        public bool ReplicateChange(int startCell, int endCell, int nextReplicate)
        {
            bool changeMade = false;
            // Rect built from two points orders the corners itself, so the drag may run in any
            // direction.
            Rect r = new Rect(GetWellPosition(startCell), GetWellPosition(endCell));
            for (int i = 0; i < ShallowPlateSelectionModel.ElementCount; i++)
                if (r.Contains(GetWellPosition(i).X, GetWellPosition(i).Y) &&
                    PlateProtocolModel[i].WellType != null
                    )
                {
                    PlateProtocolModel[i].ReplicateIndex = nextReplicate;
                    changeMade = true;
                }
            
            return changeMade;
        }

        /// <summary>
        /// Gives the zero-based column of a row-major index. For example, index 14 on a 12-column
        /// plate is column 2.
        /// </summary>
        public int GetColumn(int wellIndex)
        {       
            return wellIndex % PlateProtocolModel.ColumnCount;            
        }

        /// <summary>
        /// Returns the 1-based (column, row) of a well. For example, index 14 with 12 columns gives
        /// (3, 2).
        /// </summary>
        public Point GetWellPosition(int index)
        {           
            return new Point(((index % PlateProtocolModel.ColumnCount) + 1), (int)System.Math.Ceiling((decimal)(index + 1) / PlateProtocolModel.ColumnCount));              
        }

        /// <summary>
        /// Gives the zero-based row. For example, index 14 with 12 columns gives ceiling(15/12) - 1
        /// = 1, and index -1 gives -1.
        /// </summary>
        public int GetRow(int wellIndex)
        {         
            return (int)System.Math.Ceiling((double)(wellIndex + 1) / PlateProtocolModel.ColumnCount) - 1;
        }

        /// <summary>
        /// With clearCurrentSelection, the block between the mouse-down and mouse-up wells is
        /// selected through SelectBlock with true; otherwise each well in the block is toggled. Min
        /// and max order the corners, so drags in any direction work. A -1 index yields -1 from
        /// GetRow and GetColumn, fails the check, and leaves the selection as it is.
        /// </summary>
        public void ToggleSelection(bool clearCurrentSelection)
        {
            int row1 = GetRow(m_initialMouseDownWell);
            int col1 = GetColumn(m_initialMouseDownWell);
            int row2 = GetRow(m_mouseUpWell);
            int col2 = GetColumn(m_mouseUpWell);
            if (row1 >= 0 && col1 >= 0 && row2 >= 0 && col2 >= 0)
            {
                if (clearCurrentSelection)
                {
                    ShallowPlateSelectionModel.SelectBlock(System.Math.Min(row1, row2), System.Math.Min(col1, col2),
                        System.Math.Max(row1, row2), System.Math.Max(col1, col2), true);
                }
                else
                {
                    ShallowPlateSelectionModel.ToggleBlock(System.Math.Min(row1, row2), System.Math.Min(col1, col2),
                        System.Math.Max(row1, row2), System.Math.Max(col1, col2));
                }
            }
        }

        /// <summary>
        /// Applies the current replicate number to the dragged block of typed wells as one undo
        /// action. Without Ctrl, the number advances by one afterwards if any well changed. With
        /// Ctrl it stays the same, so the next Ctrl drag reuses it.
        /// </summary>
        public void AssignNextReplicateNumber()
        {
            // Do nothing if auto assign is not set
            if (!IsAutoAssignReplicateNumber) return;

            try
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                if (IsCtrlKeyPress)
                {
                    int nextReplicate = CurrentReplicateNumber;
                    ReplicateChange(m_initialMouseDownWell, m_mouseUpWell, nextReplicate);
                }
                else
                {
                    int nextReplicate = CurrentReplicateNumber;
                    if (ReplicateChange(m_initialMouseDownWell, m_mouseUpWell, nextReplicate))
                    {
                        // A current number below r_maxReplicateNumber advances by one, for example
                        // 3 becomes 4; at the maximum it stays the same.
                        CurrentReplicateNumber = nextReplicate >= r_maxReplicateNumber ? nextReplicate : ++nextReplicate;
                    }
                }
            }
            finally
            {
                // EndAction runs in finally, so it is reached even when the change throws and
                // stays paired with StartAction.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }

        /// <summary>
        /// Records the mouse-down well and returns whether its index lies within the selection
        /// model's element count.
        /// </summary>
        public bool IsMouseDownInContainer(Point mouseDownPoint, double containerHeight, double containerWidth)
        {
            m_initialMouseDownWell = GetWellIndex(mouseDownPoint, containerHeight, containerWidth,
                ShallowPlateSelectionModel.Boundaries);
            return m_initialMouseDownWell >= 0 &&
                   m_initialMouseDownWell < ShallowPlateSelectionModel.ElementCount;
        }

        /// <summary>
        /// Records the mouse-up well. In simple name batch input mode, that well also becomes
        /// active if it is selected, and it is published with this grid's key.
        /// </summary>
        public void AssignMouseUpWellIndex(Point mouseUpPoint, double containerHeight, double containerWidth)
        {
            m_mouseUpWell = GetWellIndex(mouseUpPoint, containerHeight, containerWidth,
                ShallowPlateSelectionModel.Boundaries);
            if (IsInSimpleNameBatchInputMode)
            {
                if (ShallowPlateSelectionModel.IsSelected(m_mouseUpWell))
                {
                    SetActiveWellOnShallowSelectionChange(m_mouseUpWell);
                }
                EventAggregator.GetEvent<WellSelectedEvent>().Publish(
                    new KeyValuePair<string, int>(Key, m_mouseUpWell));
            }                    
        }

        /// <summary>
        /// Makes the mouse-down well active if it is selected; otherwise the first selected well
        /// becomes active.
        /// </summary>
        public void SetMouseUpActiveWell()
        {
            SetActiveWellOnShallowSelectionChange(m_initialMouseDownWell);
        }

        /// <summary>
        /// Returns the dragged block in zero-based columns and rows. Width and height are
        /// differences, so a single-well drag gives a zero-size rect at that well.
        /// </summary>
        public Rect GetMouseUpActiveWellBlock()
        {
            int startRow = GetRow(m_initialMouseDownWell);
            int startColumn = GetColumn(m_initialMouseDownWell);
            int endRow = GetRow(m_mouseUpWell);
            int endColumn = GetColumn(m_mouseUpWell);

            return new Rect(System.Math.Min(startColumn, endColumn), System.Math.Min(startRow, endRow), System.Math.Abs(startColumn - endColumn), System.Math.Abs(startRow - endRow));
        }

        public Rect GetActiveWellBlock()
        {
            // Gives a zero-size rect at the active well's zero-based column and row.
            return new Rect(GetColumn(PlateProtocolModel.ActiveWellIndex), GetRow(PlateProtocolModel.ActiveWellIndex), 0, 0);
        }

        /// <summary>
        /// Pushes the current boundary to the selection model, then refreshes well selection and
        /// header states against it.
        /// </summary>
        internal void UpdateBoundary()
        {
            if (m_shallowPlateSelectionModel == null)
            {
                return;
            }

            m_shallowPlateSelectionModel.Boundaries = m_boundary;
            UpdateHeaderButtonsStates();
        }

        // This function updates the wells that we're supposed to filter and display
        public void UpdateDisplayWells()
        {
            // Handlers are removed from the wells currently shown, and the list is refilled with
            // wells whose row and column lie within the boundary. Handlers are then attached to
            // the new list, and the Cq on the analysis criteria page is refreshed. Removing the
            // handlers before clearing the list means wells that drop out of view keep no handler
            // from this view model.
            if (m_shallowPlateSelectionModel == null) return;

            foreach (Well well in WellsToDisplay)
            {
                well.PropertyChanged -= Well_PropertyChanged;

                foreach (Dye dye in well.Dyes)
                {
                    dye.PropertyChanged -= Well_DyePropertyChanged;
                }
            }
            WellsToDisplay.Clear();

            int columns;
            int colInd;
            int rowInd;

            m_shallowPlateSelectionModel.Boundaries = m_boundary;
            // Row and column indices are computed with the plate's own column count.
            columns = PlateProtocolModel.ColumnCount;
            for ( int i = 0; i < WellCollection.Count; i++)
            {
                colInd = ElementGrid<object>.GetColumnIndex(i, columns);
                rowInd = ElementGrid<object>.GetRowIndex(i, columns);

                // In analysis view every well, not only the shown ones, takes the replicate
                // underline and Cq display settings.
                if (OriginalWellDisplayMode == WellDisplayMode.AnalysisData)
                {
                    WellCollection[i].ReplicateUnderlined = IsReplicatesTreatCollectively;
                    WellCollection[i].ShowCq = IsShowCq;
                }

                // Both bounds are inclusive.
                if (colInd >= m_shallowPlateSelectionModel.Boundaries.StartColumnBoundIndex &&
                    colInd <= m_shallowPlateSelectionModel.Boundaries.EndColumnBoundIndex &&
                    rowInd >= m_shallowPlateSelectionModel.Boundaries.StartRowBoundIndex &&
                    rowInd <= m_shallowPlateSelectionModel.Boundaries.EndRowBoundIndex)

                {
                    m_wellsToDisplay.Add(WellCollection[i]);
                }

                
            }

            WellsToDisplay = m_wellsToDisplay;

            foreach (Well well in WellsToDisplay)
            {
                well.PropertyChanged += Well_PropertyChanged;

                foreach (Dye dye in well.Dyes)
                {
                    dye.PropertyChanged += Well_DyePropertyChanged;
                }
            }
            UpdateCqInAnalysisCriteriaPage();
        }
        #endregion // Public functions

        #region Private functions       
        /// <summary>
        /// Applies the multi-plate analysis filter for this plate. A dye is visible only if it has
        /// a name and that name is not in the dye filter. A well is visible only if its type
        /// abbreviation is not in the well type filter. Each well also receives the filter panel.
        /// </summary>
        private void InitializeWellsContentVisibility()
        {
            foreach (Well well in WellCollection)
            {
                well.PlateRunFilterPanel = m_plateRunFilterPanel;
                foreach (Dye dye in well.Dyes)
                {
                    if (!string.IsNullOrEmpty(dye.AssignedDyeName))
                        dye.IsVisible = !m_multiPlateRunScreenSetModel.AnalysisModel
                            .FilterModel.DyeFilter[PlateIndex].Contains(dye.AssignedDyeName);
                    else
                        dye.IsVisible = false;
                }

                well.IsVisible = !m_multiPlateRunScreenSetModel.AnalysisModel
                    .FilterModel.WellTypeFilter[PlateIndex].Contains(well.WellTypeAbbreviation);
            }
        }
        #endregion // Private functions
        public void AddToPowerPoint(FrameworkElement element)
        {
            // Forwards to the two-argument overload with 1 as its first argument.
            this.AddToPowerPoint(1,element);
        }
    }
}
