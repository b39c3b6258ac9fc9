/*
 * Keeps the Amp and melt data-marker selections of an analysis-mode thermal profile view in step
 * with the analysis criteria of plate run models. The constructor and
 * SubscribeEventsForAllSegments attach SegmentChanged and MeltSegmentChanged handlers to the
 * criteria of every plate in the multi-plate model. Those handlers read segment and element
 * indices from the criteria and move the selection and highlight across Segments. The protected
 * overrides choose a marker per segment type with GetFirstDataMarker (last argument false for Amp,
 * true for melt) and write it to m_plateRunScreenSetModel's criteria, or write -1, -1, Segment to
 * clear it. CleanUp and UnsubscribeEvents detach the criteria handlers again.
 */
using System;
using System.Linq;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// This class is the subclass of ThermalProfileControlViewModel. the only different from run view is for the thermal profile control
    /// UI type (the ThermalProfileType in base class)
    /// </summary>
    public class ThermalProfileAnalysis : ThermalProfileControlViewModel
    {
        /// <summary>
        /// Sets the view type to Analysis and looks up the selected experiment. If that experiment
        /// is not a MultiPlateRunScreenSetModel, the cast gives null and no criteria handlers are
        /// attached.
        /// </summary>
        public ThermalProfileAnalysis(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, string key)
            : base(eventAggregator, service, container, key)
        {
            Type = ThermalProfileType.Analysis;
            m_multiPlateRunScreenSetModel = container.GetExperiment(service.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
            if (m_multiPlateRunScreenSetModel != null
                && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    // Removing each handler before adding it keeps a single subscription when the
                    // same instance subscribes again, as SubscribeEventsForAllSegments also does.
                    // Without it, each re-subscription would deliver every change one more time.
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SegmentChanged -= AnalysisCriteria_SegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= AnalysisCriteria_MeltSegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SegmentChanged += AnalysisCriteria_SegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged += AnalysisCriteria_MeltSegmentChanged;
                }
            }
        }

        /// <summary>
        /// Selected data marker in thermal profile should always be set and should be sync to
        /// plate run screen model.
        /// </summary>
        protected override void SelectDataMarkerByDefault()
        {
            // Without a plate run model there is no criteria to take the default selection from,
            // so nothing is selected.
            if (m_plateRunScreenSetModel == null)
            {
                return;
            }
            // Both the Amp and the melt parts below read their indices from this one criteria
            // object. Only a slot whose marker is not selected gets refilled from it.
            Agilent.AriaMx.Model.Analysis.IAnalysisCriteria analysisCriteria = m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            if (SelectedDataMarker[(int)DataMarkerDataType.AmpData].IsSelected == false)
            {
                // If currently selected amp data marker doesn't exist anymore or it is "none" marker, use the first one
                if (analysisCriteria.AmpSegmentElementNumber < 0
                    || Segments.Count <= analysisCriteria.AmpSegmentNumber
                    || Segments[analysisCriteria.AmpSegmentNumber].Plateaus.Count <= analysisCriteria.AmpSegmentElementNumber)
                {
                    // The fallback marker is written to the criteria rather than straight into the
                    // selection slot, so the criteria stays the record of the Amp selection.
                    // GetFirstDataMarker may return null when the protocol offers no Amp marker.
                    MiniThermalProfileDataMarker dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                        m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                        DataMarkerSelectionType.All, false);
                    if (dataMarker != null)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                    else
                    {
                        // With no marker available, the slot gets a fresh marker object in place
                        // of the old one.
                        SelectedDataMarker[(int)DataMarkerDataType.AmpData] = new MiniThermalProfileDataMarker();
                    }

                }
                else
                {
                    if (SelectedDataMarker[(int)DataMarkerDataType.AmpData].IsSelected)
                    {
                        Segments[SelectedDataMarker[(int)DataMarkerDataType.AmpData].SegmentNumber].Plateaus[SelectedDataMarker[(int)DataMarkerDataType.AmpData].SegmentElementIndex].
                            SetCurrentSelectedRawDataMarker(false, false);
                    }
                    // The criteria indices passed the checks above, so the selection is set
                    // straight from them. Example: AmpSegmentNumber 2, AmpSegmentElementNumber 1
                    // and type Ramp select Segments[2].Plateaus[1] and light its ramp marker
                    // below.
                    SelectDataMarker((int)DataMarkerDataType.AmpData, analysisCriteria.AmpSegmentNumber, analysisCriteria.AmpSegmentElementNumber, analysisCriteria.AmpSegmentElementType);
                    // A null segment or plateau entry returns from the whole method, so the melt
                    // slot below is then left as it is.
                    if (Segments[analysisCriteria.AmpSegmentNumber] == null || Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber] == null)
                    {
                        return;
                    }
                    // A Plateau element highlights the plateau's hold marker and a Ramp element its
                    // ramp marker; any other element type gets no highlight.
                    if (analysisCriteria.AmpSegmentElementType == SegmentElement.Plateau)
                    {
                        Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber].SetCurrentSelectedRawDataMarker(true, false);
                    }
                    else if (analysisCriteria.AmpSegmentElementType == SegmentElement.Ramp)
                    {
                        Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber].SetCurrentSelectedRawDataMarker(false, true);
                    }

                }
            }
            // The melt slot is handled like the Amp slot, using the MeltSegment values and
            // SetMeltSegmentData, apart from the ignore case that follows.
            if (SelectedDataMarker[(int)DataMarkerDataType.MeltData].IsSelected == false)
            {
                // Melt analysis is ignored: select the melt marker from the criteria and disable ramp data markers
                if (analysisCriteria.IsIgnoreMeltAnalysis)
                {
                    SelectDataMarker((int)DataMarkerDataType.MeltData, analysisCriteria.MeltSegmentNumber,
                        analysisCriteria.MeltSegmentElementNumber, analysisCriteria.MeltSegmentElementType);
                    // When melt analysis is ignored, the selection is still copied from the
                    // criteria, and then every enabled ramp marker is disabled.
                    UncheckAndDisabledCheckedRampDataMarker();
                    // Returning here leaves the plateau and ramp highlights of the melt marker
                    // unset.
                    return;
                }

                // If currently selected melt data marker doesn't exist anymore, use the first one
                if (analysisCriteria.MeltSegmentNumber < 0 ||
                    Segments.Count <= analysisCriteria.MeltSegmentNumber ||
                    Segments[analysisCriteria.MeltSegmentNumber].Plateaus.Count <= analysisCriteria.MeltSegmentElementNumber)
                {
                    // Same fallback as in the Amp case, with true asking GetFirstDataMarker for a
                    // melt marker. The result goes to the criteria through SetMeltSegmentData.
                    MiniThermalProfileDataMarker dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                        m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                        DataMarkerSelectionType.All, true);
                    if (dataMarker != null)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                    else
                    {
                        SelectedDataMarker[(int)DataMarkerDataType.MeltData] = new MiniThermalProfileDataMarker();
                    }

                }
                else
                {
                    if (SelectedDataMarker[(int)DataMarkerDataType.MeltData].IsSelected)
                    {
                        Segments[SelectedDataMarker[(int)DataMarkerDataType.MeltData].SegmentNumber].Plateaus[SelectedDataMarker[(int)DataMarkerDataType.MeltData].SegmentElementIndex].
                            SetCurrentSelectedRawDataMarker(false, false);
                    }
                    SelectDataMarker((int)DataMarkerDataType.MeltData, analysisCriteria.MeltSegmentNumber, analysisCriteria.MeltSegmentElementNumber, analysisCriteria.MeltSegmentElementType);
                    // As in the Amp branch, a null segment or plateau ends the method before any
                    // highlight is set.
                    if (Segments[analysisCriteria.MeltSegmentNumber] == null || Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber] == null)
                    {
                        return;
                    }

                    if (analysisCriteria.MeltSegmentElementType == SegmentElement.Plateau)
                    {
                        Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber].SetCurrentSelectedRawDataMarker(true, false);
                    }
                    else if (analysisCriteria.MeltSegmentElementType == SegmentElement.Ramp)
                    {
                        Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber].SetCurrentSelectedRawDataMarker(false, true);
                    }
                }
            }

        }

        /// <summary>
        /// The fallback after a plateau is removed depends only on the segment kind. Any type other
        /// than Melt is treated as Amp, and the first marker of that kind in the protocol is
        /// returned, or null if there is none.
        /// </summary>
        protected override MiniThermalProfileDataMarker GetDataMarkerInRemovedPlateau(SegmentType segmentType, int segmentIndex, int plateauIndex)
        {
            if (segmentType != SegmentType.Melt)
            {
                return MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                DataMarkerSelectionType.All, false);
            }
            else
            {
                return MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                DataMarkerSelectionType.All, true);
            }
        }


        /// <summary>
        /// Select first data marker in thermalProfile when the plateau removed if possible
        /// </summary>
        protected override void SelectFirstDataMarkerWhenRemovePlateau(SegmentType segmentType, MiniThermalProfileDataMarker dataMarker)
        {
            // A non-null marker first empties the selection slot of its kind and is then written
            // to the criteria. A null marker clears the criteria to segment -1, element -1, type
            // Segment and leaves the slot as it is.
            if (segmentType != SegmentType.Melt)
            {
                if (dataMarker != null)
                {
                    SelectedDataMarker[(int)DataMarkerDataType.AmpData] = new MiniThermalProfileDataMarker();
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
                else
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.Segment);
                }
            }
            else
            {
                if (dataMarker != null)
                {
                    SelectedDataMarker[(int)DataMarkerDataType.MeltData] = new MiniThermalProfileDataMarker();
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
                else
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.Segment);
                }
            }
        }

        /// <summary>
        /// Acts only when the slot for that kind already holds a selection, replacing it with the
        /// first marker of that kind. If the protocol has none, both the slot and the criteria are
        /// cleared. An unselected slot stays unselected.
        /// </summary>
        protected override void SelectFirstDataMarkerWhenEnabling(SegmentType segmentType)
        {
            MiniThermalProfileDataMarker dataMarker = null;
            if (segmentType != SegmentType.Melt)
            {
                if (SelectedDataMarker[(int)DataMarkerDataType.AmpData].IsSelected)
                {
                    dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                DataMarkerSelectionType.All, false);
                    if (dataMarker != null)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                    else
                    {
                        SelectedDataMarker[(int)DataMarkerDataType.AmpData] = new MiniThermalProfileDataMarker();
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.Segment);
                    }
                }
            }
            else
            {
                if (SelectedDataMarker[(int)DataMarkerDataType.MeltData].IsSelected)
                {
                    dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                               DataMarkerSelectionType.All, true);
                    if (dataMarker != null)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                    else
                    {
                        SelectedDataMarker[(int)DataMarkerDataType.MeltData] = new MiniThermalProfileDataMarker();
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.Segment);
                    }
                }
            }
        }

        /// <summary>
        /// The reverse condition of SelectFirstDataMarkerWhenEnabling: it acts only while the slot
        /// has no selection and fills it, through the criteria, with the first marker of that kind
        /// if there is one. A selected slot is kept, and when no marker is found nothing changes.
        /// </summary>
        protected override void SelectFirstDataMarkerWhenDisabling(SegmentType segmentType)
        {
            MiniThermalProfileDataMarker dataMarker = null;
            if (segmentType != SegmentType.Melt)
            {
                if (SelectedDataMarker[(int)DataMarkerDataType.AmpData].IsSelected == false)
                {
                    dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                               DataMarkerSelectionType.All, false);
                    if (dataMarker != null)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                }
            }
            else
            {
                if (SelectedDataMarker[(int)DataMarkerDataType.MeltData].IsSelected == false)
                {
                    dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                              DataMarkerSelectionType.All, true);
                    if (dataMarker != null)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the enable and disable cases, this writes the first marker of the kind to the
        /// criteria whether or not a marker is selected, so an existing choice is replaced. When no
        /// marker is found, the criteria is left unchanged.
        /// </summary>
        protected override void UpdateDataMarkerWhenAddSegment(SegmentType segmentType)
        {
            MiniThermalProfileDataMarker dataMarker = null;
            if (segmentType != SegmentType.Melt)
            {
                dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                   DataMarkerSelectionType.All, false);
                if (dataMarker != null)
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
            }
            else
            {
                dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                                DataMarkerSelectionType.All, true);
                if (dataMarker != null)
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
            }
        }

        /// <summary>
        /// Reads Segments[segmentIndex], so the segment must still be in Segments and segmentIndex
        /// must be in range. A fallback is returned only when this segment holds the current
        /// selection of its kind; otherwise the result is null. Note that
        /// UpdateDataMarkerInRemovedSegment clears the criteria for a null marker.
        /// </summary>
        protected override MiniThermalProfileDataMarker GetDataMarkerInRemovedSegment(int segmentIndex)
        {
            if (Segments[segmentIndex].SegmentType != SegmentType.Melt)
            {

                if (SelectedDataMarker[(int)DataMarkerDataType.AmpData].IsSelected && segmentIndex == SelectedDataMarker[(int)DataMarkerDataType.AmpData].SegmentNumber)
                {
                    return MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                              DataMarkerSelectionType.All, false);
                }
            }
            else
            {
                if (SelectedDataMarker[(int)DataMarkerDataType.MeltData].IsSelected && segmentIndex == SelectedDataMarker[(int)DataMarkerDataType.MeltData].SegmentNumber)
                {
                    return MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol,
                                                                              DataMarkerSelectionType.All, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the marker's segment, element index and element type to the Amp or melt criteria;
        /// a null marker sets them to -1, -1, Segment. Example: for a Melt segment type, a marker
        /// for segment 0, element 2 calls SetMeltSegmentData(0, 2, its type).
        /// </summary>
        protected override void UpdateDataMarkerInRemovedSegment(SegmentType segmentType, MiniThermalProfileDataMarker dataMarker)
        {
            if (segmentType != SegmentType.Melt)
            {
                if (dataMarker != null)
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
                else
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.Segment);
                }
            }
            else
            {
                if (dataMarker != null)
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
                else
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.Segment);
                }
            }
        }

        /// <summary>
        /// Uncheck and disabled ramp rate data marker.
        /// </summary>
        private void UncheckAndDisabledCheckedRampDataMarker()
        {
            // Walks every plateau of every segment and calls DisableAndUncheckMeltDataMarker on
            // each one whose ramp marker is enabled. Plateaus whose ramp marker is already
            // disabled are skipped.
            for (int i = 0; i < Segments.Count; i++)
            {
                SegmentViewModel segmentViewModel = Segments[i];
                for (int j = 0; j < segmentViewModel.Plateaus.Count; j++)
                {
                    if (segmentViewModel.Plateaus[j].RampDataMarkerViewModel.IsEnabled)
                    {
                        segmentViewModel.Plateaus[j].DisableAndUncheckMeltDataMarker();
                    }
                }
            }
        }

        /// <summary>
        /// Reset gray out ramp data marker
        /// </summary>
        private void ResetGrayOutRampDataMarker()
        {
            // Walks every plateau of every segment and resets only those whose ramp marker is
            // grayed out.
            for (int i = 0; i < Segments.Count; i++)
            {
                SegmentViewModel segmentViewModel = Segments[i];
                for (int j = 0; j < segmentViewModel.Plateaus.Count; j++)
                {
                    if (segmentViewModel.Plateaus[j].RampDataMarkerViewModel.IsGrayOut)
                    {
                        segmentViewModel.Plateaus[j].ResetGrayRampDataMarker();
                    }
                }
            }
        }

        private void AnalysisCriteria_MeltSegmentChanged(object sender, EventArgs e)
        {
            // Without a protocol there is nothing to compare the view against, so the change is
            // ignored.
            if (ThermalProfileSetupScreenModel.ThermalProfileProtocol == null)
            {
                return;
            }
            Agilent.AriaMx.Model.Analysis.AnalysisCriteria analysisCriteria = sender as Agilent.AriaMx.Model.Analysis.AnalysisCriteria;
            // The criteria is applied fully only when the view matches the protocol: the same
            // segment count, non-negative indices, and a plateau count equal to the segment's
            // IntervalCount / 2 in integer division, so 6 or 7 intervals both need 3 plateaus. The
            // index checks come before the protocol indexer, so a cleared criteria (-1) never
            // reaches it.
            if (ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount != Segments.Count ||
                analysisCriteria.MeltSegmentNumber < 0 ||
                analysisCriteria.MeltSegmentElementNumber < 0 ||
                ThermalProfileSetupScreenModel.ThermalProfileProtocol[analysisCriteria.MeltSegmentNumber].IntervalCount / 2 != Segments[analysisCriteria.MeltSegmentNumber].Plateaus.Count)
            {
                // On a mismatch or a cleared criteria, the raw criteria values are still passed to
                // SelectDataMarker and every enabled ramp marker is disabled. This is the same
                // handling as the ignored-melt case in SelectDataMarkerByDefault.
                SelectDataMarker((int)DataMarkerDataType.MeltData, analysisCriteria.MeltSegmentNumber,
                        analysisCriteria.MeltSegmentElementNumber, analysisCriteria.MeltSegmentElementType);
                UncheckAndDisabledCheckedRampDataMarker();
                return;
            }

            // With a consistent view, grayed ramp markers are reset before the new highlight is
            // set.
            ResetGrayOutRampDataMarker();
            // Clears the old melt highlight, using the indices still held in the slot, before
            // SelectDataMarker is called with the new indices.
            if (SelectedDataMarker[(int)DataMarkerDataType.MeltData].IsSelected)
            {
                Segments[SelectedDataMarker[(int)DataMarkerDataType.MeltData].SegmentNumber].Plateaus[SelectedDataMarker[(int)DataMarkerDataType.MeltData].SegmentElementIndex].
                    SetCurrentSelectedRawDataMarker(false, false);
            }
            SelectDataMarker((int)DataMarkerDataType.MeltData, analysisCriteria.MeltSegmentNumber, analysisCriteria.MeltSegmentElementNumber, analysisCriteria.MeltSegmentElementType);
            // A null segment or plateau entry ends the handler with the selection made but no
            // highlight set.
            if (Segments[analysisCriteria.MeltSegmentNumber] == null || Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber] == null)
            {
                return;
            }

            if (analysisCriteria.MeltSegmentElementType == SegmentElement.Plateau)
            {
                Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber].SetCurrentSelectedRawDataMarker(true, false);
            }
            else if (analysisCriteria.MeltSegmentElementType == SegmentElement.Ramp)
            {
                Segments[analysisCriteria.MeltSegmentNumber].Plateaus[analysisCriteria.MeltSegmentElementNumber].SetCurrentSelectedRawDataMarker(false, true);
            }
        }

        /// <summary>
        /// Pushes a selection change from the view into the criteria, the opposite direction to the
        /// two handlers. The segment index comes from segmentViewModelIndex rather than from the
        /// marker. A deselected marker writes -1, -1 but keeps its element type. Any null along the
        /// model chain makes the call do nothing.
        /// </summary>
        protected override void UpdateDataMarkerSelection(int segmentViewModelIndex, MiniThermalProfileDataMarker dataMarker)
        {
            if (dataMarker != null && m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.AnalysisScreenModel != null && m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                if (Segments[segmentViewModelIndex].SegmentType != SegmentType.Melt)
                {
                    if (dataMarker.IsSelected)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(segmentViewModelIndex, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                    else
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, dataMarker.SegmentElementType);
                    }
                }
                else
                {
                    if (dataMarker.IsSelected)
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(segmentViewModelIndex, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    }
                    else
                    {
                        m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, dataMarker.SegmentElementType);
                    }
                }
            }
        }

        private void AnalysisCriteria_SegmentChanged(object sender, EventArgs e)
        {
            Agilent.AriaMx.Model.Analysis.AnalysisCriteria analysisCriteria = sender as Agilent.AriaMx.Model.Analysis.AnalysisCriteria;
            if (ThermalProfileSetupScreenModel.ThermalProfileProtocol == null)
            {
                return;
            }

            // Same consistency checks as in AnalysisCriteria_MeltSegmentChanged, but here a
            // mismatch returns without touching the Amp selection or the ramp markers.
            if (ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount != Segments.Count ||
                analysisCriteria.AmpSegmentNumber < 0 ||
                analysisCriteria.AmpSegmentElementNumber < 0 ||
                ThermalProfileSetupScreenModel.ThermalProfileProtocol[analysisCriteria.AmpSegmentNumber].IntervalCount / 2 != Segments[analysisCriteria.AmpSegmentNumber].Plateaus.Count)
            {
                return;
            }

            // Clears the previous Amp highlight, using the slot's indices, before the new
            // selection is made.
            if (SelectedDataMarker[(int)DataMarkerDataType.AmpData].IsSelected)
            {
                Segments[SelectedDataMarker[(int)DataMarkerDataType.AmpData].SegmentNumber].Plateaus[SelectedDataMarker[(int)DataMarkerDataType.AmpData].SegmentElementIndex].
                    SetCurrentSelectedRawDataMarker(false, false);
            }
            SelectDataMarker((int)DataMarkerDataType.AmpData, analysisCriteria.AmpSegmentNumber, analysisCriteria.AmpSegmentElementNumber, analysisCriteria.AmpSegmentElementType);
            if (Segments[analysisCriteria.AmpSegmentNumber] == null || Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber] == null)
            {
                return;
            }

            if (analysisCriteria.AmpSegmentElementType == SegmentElement.Plateau)
            {
                Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber].SetCurrentSelectedRawDataMarker(true, false);
            }
            else if (analysisCriteria.AmpSegmentElementType == SegmentElement.Ramp)
            {
                Segments[analysisCriteria.AmpSegmentNumber].Plateaus[analysisCriteria.AmpSegmentElementNumber].SetCurrentSelectedRawDataMarker(false, true);
            }

        }

        /// <summary>
        ///  Unsubscribe events before Thermal profile reload
        /// </summary>
        public override void CleanUp()
        {
            // The base cleanup runs first. Then the criteria handlers are detached from every
            // plate, so those criteria no longer call these handlers.
            base.CleanUp();

            if (m_multiPlateRunScreenSetModel != null
                && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SegmentChanged -= AnalysisCriteria_SegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= AnalysisCriteria_MeltSegmentChanged;
                }
            }
        }

        protected override void UnsubscribeEvents()
        {
            // Same detachment as in CleanUp, done after the base unsubscription.
            base.UnsubscribeEvents();
            if (m_multiPlateRunScreenSetModel != null
                && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SegmentChanged -= AnalysisCriteria_SegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= AnalysisCriteria_MeltSegmentChanged;
                }
            }
        }

        protected override void SubscribeEventsForAllSegments()
        {
            // After the base subscribes its own handlers, the criteria handlers are reattached
            // with the remove-first pattern used in the constructor.
            base.SubscribeEventsForAllSegments();
            if (m_multiPlateRunScreenSetModel != null
               && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SegmentChanged -= AnalysisCriteria_SegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= AnalysisCriteria_MeltSegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SegmentChanged += AnalysisCriteria_SegmentChanged;
                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged += AnalysisCriteria_MeltSegmentChanged;
                }
            }
        }
    }
}
