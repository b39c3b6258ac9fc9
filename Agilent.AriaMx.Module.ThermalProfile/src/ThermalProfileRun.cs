/*
 * Keeps the run-time thermal profile view models' data-marker selection in step with the raw data
 * plots model held by the setup screen model. Most overrides pick the protocol's first marker
 * through MiniThermalProfileDataMarkerUtil.GetFirstDataMarker and pass its segment number, element
 * index and element type to RawDataPlotsSetupModel.UpdateRawDataPlotsModel. When there is no
 * marker, they pass -1, -1 and SegmentElement.Unknown instead. The RawDataPlotsModelChanged
 * handler unmarks the old plateau in Segments and marks the new one, so the view highlight and
 * SelectedDataMarker[0] are set there rather than by the overrides. SelectDataMarkerByDefault
 * attaches that handler, and UnsubscribeEvents detaches it.
 */
using System;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Run time thermal profile control (editable)
    /// </summary>
    public class ThermalProfileRun : ThermalProfileControlViewModel
    {
        /// <summary>
        /// Unsubscribes from events.
        /// </summary>
		protected override void UnsubscribeEvents()
		{
			// The base teardown runs first. Removing a handler that was never added is a no-op in
			// C#, so only the null references need guarding here.
			base.UnsubscribeEvents();

            if (m_thermalProfileSetupScreenModel != null && m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel != null)
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataPlotsModelChanged -= RawDataPlotsSetupModel_RawDataPlotsModelChanged;
            }
		}

        /// <summary>
        /// Subscribes the plots-model handler, then selects a default marker only if slot 0 of
        /// SelectedDataMarker is not already selected. An existing selection is left alone.
        /// </summary>
        protected override void SelectDataMarkerByDefault()
        {
            m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataPlotsModelChanged += RawDataPlotsSetupModel_RawDataPlotsModelChanged;

            // This stays false when the analysis screen model or its criteria are missing, so the
            // flag passed to GetFirstDataMarker is then false.
            bool isIgnoreMeltAnalysis = false;
            if (m_plateRunScreenSetModel.AnalysisScreenModel != null && m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                isIgnoreMeltAnalysis = m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.IsIgnoreMeltAnalysis;
            }

            // Data marker not selected.
            if (!SelectedDataMarker[0].IsSelected)
            {
                // Select 1st data marker.
                var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                    ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, isIgnoreMeltAnalysis);

                // Only the raw data plots model is told here. SelectedDataMarker[0] is set by the
                // change handler subscribed above, through SetCurrentSelectedRawDataMarker and
                // SelectDataMarker.
                if (dataMarker != null)
                {
                    m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
                else
                {
                    // The protocol yields no marker, so slot 0 gets a fresh marker object instead
                    // of keeping the old one.
                    SelectedDataMarker[0] = new MiniThermalProfileDataMarker();
                }
            }
        }

        /// <summary>
        /// Walks every segment whose protocol segment is flagged IsHRMMeltSegment. For each plateau
        /// whose ramp data marker is enabled, it calls DisableAndUncheckMeltDataMarker; plateaus in
        /// other segments are not touched.
        /// </summary>
        private void UncheckAndDisabledCheckedRampDataMarker()
        {
            for (int segIndex = 0; segIndex < Segments.Count; segIndex++)
            {
                if (Segments[segIndex].ThermalProfileProtocolSegment.IsHRMMeltSegment)
                {
                    var segViewModel = Segments[segIndex];

                    for (int plateuIndex = 0; plateuIndex < segViewModel.Plateaus.Count; plateuIndex++)
                    {
                        if (segViewModel.Plateaus[plateuIndex].RampDataMarkerViewModel.IsEnabled)
                        {
                            segViewModel.Plateaus[plateuIndex].DisableAndUncheckMeltDataMarker();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the gray-out state across all segments, calling ResetGrayRampDataMarker only on
        /// plateaus whose ramp data marker reports IsGrayOut.
        /// </summary>
        private void ResetGrayOutRampDataMarker()
        {
            for (int segIndex = 0; segIndex < Segments.Count; segIndex++)
            {
                var segViewModel = Segments[segIndex];

                for (int plateuIndex = 0; plateuIndex < segViewModel.Plateaus.Count; plateuIndex++)
                {
                    if(segViewModel.Plateaus[plateuIndex].RampDataMarkerViewModel.IsGrayOut)
                    {
                        segViewModel.Plateaus[plateuIndex].ResetGrayRampDataMarker();
                    }
                }
            }           
        }

        /// <summary>
        /// Moves the highlight from the previously selected element to the one named in the event
        /// arguments. It reads the old position from SelectedDataMarker[0] before
        /// SetCurrentSelectedRawDataMarker overwrites it.
        /// </summary>
        private void RawDataPlotsSetupModel_RawDataPlotsModelChanged(object sender, RawDataPlotsModelChangedEventArgs e)
        {
            // A segment count that differs from the protocol means the view models are out of step
            // with the model, so indexing Segments could go wrong; negative numbers signal "no
            // marker" and only refresh the selected marker binding.
            if (m_thermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount != Segments.Count)
                return;

            if (e.RawDataSegmentNumber < 0 || e.RawDataSegmentElementNumber < 0)
            {
                UpdateSelectedDataMarker();
                return;
            }

            // Unselect the previous selected raw data marker.
            if (SelectedDataMarker[0].IsSelected)
            {
                // Both flags false clear the ramp and plateau highlight on the old element. The
                // segment-count check above keeps the old segment index within Segments.
                Segments[SelectedDataMarker[0].SegmentNumber].
                Plateaus[SelectedDataMarker[0].SegmentElementIndex].SetCurrentSelectedRawDataMarker(false, false);
            }

            // Set the current selected raw data marker.
            SetCurrentSelectedRawDataMarker(e.RawDataSegmentNumber, e.RawDataSegmentElementNumber, e.RawDataSelectedSegmentElementType);
        }

        /// <summary>
        /// Marks one ramp or plateau as the current raw data selection. It records that element in
        /// slot 0 and refreshes the binding through UpdateSelectedDataMarker.
        /// </summary>
        private void SetCurrentSelectedRawDataMarker(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType)
        {
            // When delete the last plateau(melt analysis plateau), update raw data plots binding.
            if (segmentNumber == -1 || segmentElementNumber == -1)
            {
                UpdateSelectedDataMarker();
                return;
            }

            // Indices outside Segments or the segment's Plateaus are ignored silently, leaving the
            // selection as it was. In the call below, Ramp sets only the first flag and Plateau
            // only the second, so Unknown sets neither. For example, (1, 0, Plateau) highlights
            // the plateau of the first element of segment 1.
            if (segmentNumber < Segments.Count && segmentElementNumber < Segments[segmentNumber].Plateaus.Count)
            {
                // Set the current selected raw data marker.
                Segments[segmentNumber].Plateaus[segmentElementNumber].SetCurrentSelectedRawDataMarker(segmentElementType == SegmentElement.Ramp, segmentElementType == SegmentElement.Plateau); 

                // Stores the new position in slot 0 so that the next change event knows which
                // element to unmark.
                SelectDataMarker(0, segmentNumber, segmentElementNumber, segmentElementType);

                UpdateSelectedDataMarker();
            }
        }

		/// <summary>
		/// Looks for a replacement only when the selected marker sits on the plateau being removed,
		/// matching both segment and plateau index. The lookup passes false for the melt-analysis
		/// flag. A null return covers two cases, "not affected" and "nothing left", and slot 0 is
		/// blanked only in the second.
		/// </summary>
		protected override MiniThermalProfileDataMarker GetDataMarkerInRemovedPlateau(SegmentType segmentType, int segmentIndex, int plateauIndex)
		{
            MiniThermalProfileDataMarker dataMarker = null;

            if (SelectedDataMarker[0].IsSelected &&
                segmentIndex == SelectedDataMarker[0].SegmentNumber &&
                plateauIndex == SelectedDataMarker[0].SegmentElementIndex)
            {
                dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                    m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, false);

                if (dataMarker == null)
                {
                    SelectedDataMarker[0] = new MiniThermalProfileDataMarker();
                }
            }

            return dataMarker;
		}

	    /// <summary>
	    /// A non-null marker is stored in slot 0 and sent to the plots model. A null marker sends
	    /// -1, -1, Unknown, which the change handler answers only with UpdateSelectedDataMarker.
	    /// </summary>
	    protected override void SelectFirstDataMarkerWhenRemovePlateau(SegmentType segmentType, MiniThermalProfileDataMarker dataMarker)
		{
            if (dataMarker != null)
            {
                SelectedDataMarker[0] = dataMarker;
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
            }
            else
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(-1, -1, SegmentElement.Unknown);
            }
		}

		/// <summary>
		/// Acts only while a marker is selected. It then reselects the protocol's first marker, or
		/// blanks slot 0 and clears the plots model when none remain.
		/// </summary>
		protected override void SelectFirstDataMarkerWhenEnabling(SegmentType segmentType)
		{
            if (!SelectedDataMarker[0].IsSelected)
                return;
                  
            // Select the first available data marker.
            var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, false);
            if (dataMarker != null)
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
            }
            else
            {
                SelectedDataMarker[0] = new MiniThermalProfileDataMarker();

                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(-1, -1, SegmentElement.Unknown);
            }
		}

		/// <summary>
		/// The reverse case: this acts only while nothing is selected, so an existing selection
		/// survives disabling. When no marker exists, nothing is changed.
		/// </summary>
		protected override void SelectFirstDataMarkerWhenDisabling(SegmentType segmentType)
		{
            if (SelectedDataMarker[0].IsSelected)
                return;

		    // Select the first available data marker.
            var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, false);
            if (dataMarker != null)
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
            }
		}

		/// <summary>
		/// The view-model index is sent as the segment number instead of dataMarker.SegmentNumber.
		/// A null marker, screen model or plots model turns the call into a no-op.
		/// </summary>
		protected override void UpdateDataMarkerSelection(int segmentViewModelIndex, MiniThermalProfileDataMarker dataMarker)
		{
            if(dataMarker == null || m_thermalProfileSetupScreenModel == null || m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel == null)
                return;

            m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(segmentViewModelIndex, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
		}

		/// <summary>
		/// After a segment is added, the plots model is pointed at the protocol's first marker,
		/// whatever was selected before. With no marker, it keeps its current state.
		/// </summary>
		protected override void UpdateDataMarkerWhenAddSegment(SegmentType segmentType)
		{
            var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, false);
            if (dataMarker != null)
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
            }
		}

        /// <summary>
        /// Returns a replacement only when the removed segment holds the current selection. The
        /// plateau index is not compared, because the whole segment goes.
        /// </summary>
        protected override MiniThermalProfileDataMarker GetDataMarkerInRemovedSegment(int segmentIndex)
		{
            if (SelectedDataMarker[0].IsSelected &&
                segmentIndex == SelectedDataMarker[0].SegmentNumber)
            {
                return MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                    m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, false);
            }
            return null;
		}

        /// <summary>
        /// Unlike SelectFirstDataMarkerWhenRemovePlateau, this does not write slot 0. The change
        /// handler sets it when the plots model reports the new position.
        /// </summary>
        protected override void UpdateDataMarkerInRemovedSegment(SegmentType segmentType, MiniThermalProfileDataMarker dataMarker)
		{
            if (dataMarker != null)
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
            }
            else
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(-1, -1, SegmentElement.Unknown);
            }
		}

		/// <summary>
		/// Behaves like UpdateDataMarkerWhenAddSegment: the first marker of the protocol becomes
		/// the plots selection, and a null lookup changes nothing.
		/// </summary>
		protected override void UpdateDataMarkerWhenAddPlateau(SegmentType segmentType, int segmentIndex, int plateauIndex)
		{
            // Update the raw data marker binding.
            var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, null, false);
            if (dataMarker != null)
            {
                m_thermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
            }
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermalProfileRun"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="service">The experiment service.</param>
        /// <param name="container">The experiment container.</param>
        /// <param name="key">The experiment key.</param>
        public ThermalProfileRun(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, string key)
            : base(eventAggregator, service, container, key)
        {
            // Type marks this instance as the run-time variant of the shared base view model.
            Type = ThermalProfileType.Run;
        }
	}
}
