/*
 * Editable setup variant of the thermal profile view model. It lets the user select, remove,
 * reorder and reshape segments and plateaus, and it writes data-marker choices into the analysis
 * criteria instead of the raw data plots model. The commands built in InitializeCommands act on
 * ContextMenuSegment or on the last selected plateau, and they route structural changes through
 * m_thermalProfileSetupScreenModel. Segment_Removed is the shared removal path for both preview
 * and real segments, and SetAmplificationStep reuses it before re-adding a segment. The
 * constructor subscribes to UpdateHasInstrumentDataEvent for this Key, and the HasAnalysisData
 * setter derives read-only state from the run state and protocol type.
 * UnsubscribeEventAggregatorEvents undoes that subscription and the per-segment handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.ThermalProfile.Event;

namespace Agilent.AriaMx.Module.ThermalProfile
{
	/// <summary>
	/// Control used for designing a thermal profile.
	/// </summary>
	public class ThermalProfileSetup : ThermalProfileControlViewModel
	{
		#region Constants

		/// <summary>
		/// Extra pixels added per preceding segment when the add-segment icons are placed. For
		/// example, with three segments before the selected one, both icons move right by 3.0.
		/// </summary>
		private const double OFFSET_INCREMENTAL_BY_SEGMENT = 1.0d;

		#endregion Constants

		#region Commands

		/// <summary>
		/// Command to remove a segment from the thermal profile.
		/// </summary>
		public ICommand RemoveSegmentCommand { get; private set; }

		/// <summary>
		/// Command to remove a plateau from a segment in the thermal profile.
		/// </summary>
		public ICommand RemovePlateauCommand { get; private set; }

		/// <summary>
		/// Replaces the context-menu segment with a two-step amplification segment. It is enabled
		/// only when no preview segment is shown and the segment does not already have two
		/// plateaus.
		/// </summary>
		public ICommand ChangeAmplificationStep2Command { get; private set; }

		/// <summary>
		/// The same for three steps: it is disabled when the segment already has three plateaus or
		/// a preview is present.
		/// </summary>
		public ICommand ChangeAmplificationStep3Command { get; private set; }

		/// <summary>
		/// Commands to move the context-menu segment one place to the left or to the right.
		/// </summary>
		public ICommand PlaceSegmentLeftCommand { get; private set; }

		public ICommand PlaceSegmentRightCommand { get; private set; }

		#endregion Commands

		#region Private members

        /// <summary>
        /// Token for the UpdateHasInstrumentDataEvent subscription. It is null after unsubscribing,
        /// which makes a second unsubscribe call skip the event.
        /// </summary>
        private SubscriptionToken m_updateHasInstrumentDataChangedEventToken;

		#endregion Private members

		#region Construction/Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="ThermalProfileSetup"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="service">The experiment service.</param>
        /// <param name="container">The experiment container.</param>
        /// <param name="key">The experiment key.</param>
        public ThermalProfileSetup(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, string key)
            : base(eventAggregator, service, container, key)
        {
            Type = ThermalProfileType.Setup;

            // The arguments run the handler on the UI thread, keep the subscriber reference alive,
            // and filter to payloads whose Key equals this instance's Key. When instrument data
            // exists on the screen set model, its HaveData wins over the payload's Value.
            m_updateHasInstrumentDataChangedEventToken = m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Subscribe(n =>
                {
                    HasAnalysisData = m_plateRunScreenSetModel.PlateRunInstrumentData != null
                        ? m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData
                        : n.Value;
                },
                ThreadOption.UIThread, true, n => n.Key == Key);

            // Resolved separately from the service passed to the base. RemoveSelectedPlateau reads
            // SelectedExperimentKey from this instance.
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
        }

        /// <summary>
        /// Unsubscribes from event aggregator events.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
			base.UnsubscribeEventAggregatorEvents();

			if (m_updateHasInstrumentDataChangedEventToken != null)
			{
				m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Unsubscribe(m_updateHasInstrumentDataChangedEventToken);
				m_updateHasInstrumentDataChangedEventToken = null;
			}

			// Segment handlers are also detached in UnsubscribeEvents. Removing a handler that is
			// not attached is a no-op, so both teardown paths can run.
			if (Segments != null)
            {
                foreach (var segment in Segments)
                {
                    segment.RemoveSegment -= Segment_Removed;
                    segment.SegmentUnselect -= Segment_Deselected;
					segment.SegmentSelected -= Segment_Selected;
                }
            }
		}
        
		#endregion //Construction/Initialization

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether the thermal profile has analysis data.
		/// </summary>
		public override bool HasAnalysisData
		{
			// Returns the base value, while the setter writes m_hasAnalysisData directly and may
			// also change IsReadOnly.
			get { return base.HasAnalysisData; }
			// Read-only state is recomputed only when the run state is not Started, Paused or
			// Idle. In that case, a Tm protocol with no data becomes read-only, and otherwise
			// read-only simply equals value. For example, Tm with false gives true, any protocol
			// with true gives true, and non-Tm with false gives false.
			set
			{
				m_hasAnalysisData = value;
				if (CurrentExperimentState != PlateRunState.Started &&
					CurrentExperimentState != PlateRunState.Paused &&
					CurrentExperimentState != PlateRunState.Idle)
				{
					if (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.Tm &&
						!value)
					{
						IsReadOnly = true;
					}
					else
					{
                        IsReadOnly = value;
					}
				}
			}
		}

        public IExperimentService ExperimentService { get; set; }

		#endregion Properties

		#region Events

		/// <summary>
		/// Attaches events to all segments.
		/// </summary>
        protected override void SubscribeEventsForAllSegments()
		{
			// Hooks the remove, deselect and select handlers onto each segment present now.
			// Segments added later need SubscribeEventsForSegment on their own.
			foreach (var segment in Segments)
			{
				SubscribeEventsForSegment(segment);
			}
		}

		/// <summary>
		/// Attaches events to a specific segment.
		/// </summary>
		/// <param name="segment">The segment.</param>
        protected override void SubscribeEventsForSegment(SegmentViewModel segment)
		{
			segment.RemoveSegment += Segment_Removed;
			segment.SegmentUnselect += Segment_Deselected;
			segment.SegmentSelected += Segment_Selected;
		}

		/// <summary>
		/// Detaches events from all segments.
		/// </summary>
        protected override void UnsubscribeEvents()
		{
			// The base teardown runs before the per-segment handlers are detached from every
			// current segment.
			base.UnsubscribeEvents();

			foreach (var segment in Segments)
			{
                UnsubscribeEventsForSegment(segment);
			}
		}

		/// <summary>
		/// Detaches events from a specific segment.
		/// </summary>
		/// <param name="segment">The segment.</param>
        protected override void UnsubscribeEventsForSegment(SegmentViewModel segment)
		{
			segment.RemoveSegment -= Segment_Removed;
			segment.SegmentUnselect -= Segment_Deselected;
			segment.SegmentSelected -= Segment_Selected;
		}

		#endregion Events

		#region Segment events

		/// <summary>
		/// Controls what happens when a segment is left-clicked (selected)	.
		/// </summary>
		/// <param name="segment">The segment.</param>
		protected override void Segment_Selected(SegmentViewModel segment)
		{
			// Clicks are ignored in read-only and mini modes, so SelectedSegment stays unchanged
			// there.
			if (IsReadOnly || IsMiniMode)
			{
				return;
			}

			SelectedSegment = segment;

			// A preview segment still becomes SelectedSegment, but it gets no add-left or
			// add-right icons.
			if (segment.IsNewSegment)
			{
				return;
			}

			double leftMarginOfSelectedSegment = 0;
			double rightMarginOfSelectedSegment = 0;
			// Used as the bottom margin of both icons, an eighth of the segment's rendered height.
			double yOffset = segment.ActualHeight / 8d;

			// Left margin of selected segment
			int offsetCount = 0;
			// Sums the widths of all segments before the selected one, each Plateaus.Count *
			// PlateauWidth, and counts them. For example, with PlateauWidth 100 and earlier
			// segments of 2 and 3 plateaus, the left margin is 500 and offsetCount is 2.
			for (int i = 0; i < Segments.IndexOf(segment); i++)
			{
				offsetCount++;
				double currentSegmentTotalWidth = Segments[i].Plateaus.Count * PlateauWidth;
				leftMarginOfSelectedSegment += currentSegmentTotalWidth;
			}

			// right margin of segment
			rightMarginOfSelectedSegment = leftMarginOfSelectedSegment + (segment.Plateaus.Count * PlateauWidth);

			// show add left segment icon
			if (leftMarginOfSelectedSegment >= ScrollViewerHorizontalOffset)
			{
                // Converts content position to visible position. With left margin 500, scroll
                // offset 200 and offsetCount 2, this gives -12 + 500 - 200 + 2 = 290.
                double leftMarginOffset = -12d + leftMarginOfSelectedSegment - ScrollViewerHorizontalOffset + (OFFSET_INCREMENTAL_BY_SEGMENT * offsetCount); 

                AddLeftSegmentMargin = new Thickness(leftMarginOffset, 0, 0, yOffset);

				IsAddLeftSegmentShown = true;
			}
			else
			{
				// Only the flag is cleared here. AddLeftSegmentMargin keeps its last value, unlike
				// the right icon, which is moved off-screen.
				IsAddLeftSegmentShown = false;
			}

            // Continuing the example, a selected segment of 2 plateaus gives a right margin of
            // 700, so this is -12 + 700 - 200 = 488. The branch below adds the segment offset to
            // reach 490.
            double rightMarginOffset = -12d + rightMarginOfSelectedSegment - ScrollViewerHorizontalOffset;

			// show add right segment icon
			if (rightMarginOfSelectedSegment >= ScrollViewerHorizontalOffset)
			{
                rightMarginOffset += (OFFSET_INCREMENTAL_BY_SEGMENT * offsetCount);

                AddRightSegmentMargin = new Thickness(rightMarginOffset, 0, -14d, yOffset);

				IsAddRightSegmentShown = true;
			}
			else
			{
                AddRightSegmentMargin = new Thickness(-9999, 0, 0, 0); // move it far away from viewable area

				IsAddRightSegmentShown = false;
			}
		}
        /// <summary>
        /// Passes whether the added plateau's segment is a melt segment into the lookup, then
        /// stores the marker in the matching slot of the analysis criteria. The two conditions
        /// below are mutually exclusive, so exactly one setter runs when a marker is found.
        /// </summary>
        protected override void UpdateDataMarkerWhenAddPlateau(SegmentType segmentType, int segmentIndex, int plateauIndex)
		{
            // Update the current selected analysis data marker.
            var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(
                m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.All, segmentType == SegmentType.Melt, false);

            if (dataMarker != null)
            {
                if (segmentType != SegmentType.Melt)
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }

                if (segmentType == SegmentType.Melt)
                {
                    m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                }
            }           
		}

		/// <summary>
		/// Controls what happens when a segment is right-clicked (deselected)	.
		/// </summary>
		/// <param name="segment">The segment.</param>
		private void Segment_Deselected(SegmentViewModel segment)
		{
			// IsSelected is cleared even for a preview segment, but only real segments hide the
			// add icons.
			segment.IsSelected = false;

			if (segment.IsNewSegment)
			{
				return;
			}

			IsAddLeftSegmentShown = false;
			IsAddRightSegmentShown = false;
		}

		#endregion Segment events

		#region Commands

		/// <summary>
		/// Initializes the commands used by the class.
		/// </summary>
		protected override void InitializeCommands()
		{
            base.InitializeCommands();

            // Removal needs an enabled context-menu segment. The plateau command only needs a last
            // selected plateau, and RemoveSelectedPlateau also requires that plateau to be
            // selected.
            RemoveSegmentCommand = new RelayCommand(n => Segment_Removed(ContextMenuSegment), n => ContextMenuSegment != null && ContextMenuSegment.IsEnabled);
            RemovePlateauCommand = new RelayCommand(n => RemoveSelectedPlateau(), n => m_lastSelectedPlateau != null);
            // NewSegmentPreviewIndex <= -1 means no preview segment is in Segments, so view and
            // protocol indices coincide while these commands are enabled.
            ChangeAmplificationStep2Command = new RelayCommand(n => ChangeAmplificationStep2(ContextMenuSegment), 
                n => ContextMenuSegment != null && NewSegmentPreviewIndex <= -1 && ContextMenuSegment.Plateaus.Count != 2);
            ChangeAmplificationStep3Command = new RelayCommand(n => ChangeAmplificationStep3(ContextMenuSegment),
                n => ContextMenuSegment != null && NewSegmentPreviewIndex <= -1 && ContextMenuSegment.Plateaus.Count != 3);
            // A segment is placed as a drag and drop of it places it, through the screen model.
            PlaceSegmentLeftCommand = new RelayCommand(n => PlaceSegment(ContextMenuSegment, -1),
                n => ContextMenuSegment != null && NewSegmentPreviewIndex <= -1 && Segments.IndexOf(ContextMenuSegment) > 0);
            // A right move needs a segment after this one. Together with the left check, a lone
            // segment can move neither way.
            PlaceSegmentRightCommand = new RelayCommand(n => PlaceSegment(ContextMenuSegment, 1),
                n => ContextMenuSegment != null && NewSegmentPreviewIndex <= -1 && Segments.IndexOf(ContextMenuSegment) < Segments.Count - 1);
		}

		/// <summary>
		/// Moves the segment by the given number of places.
		/// </summary>
		private void PlaceSegment(SegmentViewModel segment, int places)
		{
			// The commands that call this are enabled only without a preview, so the Segments
			// index used here is also the protocol index that MoveSegment receives.
			int index = Segments.IndexOf(segment);
			m_thermalProfileSetupScreenModel.MoveSegment(index, index + places);
		}

		/// <summary>
		/// Changes amplification step to two-step.
		/// </summary>
		/// <param name="selectedSegment">The selected segment.</param>
		private void ChangeAmplificationStep2(SegmentViewModel selectedSegment)
		{
			SetAmplificationStep(selectedSegment, "Amp. 2-Step");
		}

		/// <summary>
		/// Changes amplification step to three-step.
		/// </summary>
		/// <param name="selectedSegment">The selected segment.</param>
		private void ChangeAmplificationStep3(SegmentViewModel selectedSegment)
		{
			SetAmplificationStep(selectedSegment, "Amp. 3-Step");
		}

		/// <summary>
		/// Sets the number of amplification steps in the segment.
		/// The segment will be removed and re-added.
		/// </summary>
		/// <param name="selectedSegment">The selected segment.</param>
		/// <param name="ampStepType">Type of the amp step.</param>
		private void SetAmplificationStep(SegmentViewModel selectedSegment, string ampStepType)
		{
			// Checks only the plateaus the change would add against the total limit. Going from
			// one plateau to three checks 2 extra, from two to three checks 1, and from one to two
			// checks 1, while shrinking is never checked.
			bool exceedTotalPlateaus = false;
			if (ampStepType == "Amp. 3-Step")
			{
				if (selectedSegment.Plateaus.Count < 3)
				{
					if (selectedSegment.Plateaus.Count == 1)
					{
						if (ExceedTotalPlateauLimit(2))
						{
							exceedTotalPlateaus = true;
						}
					}
					else if (ExceedTotalPlateauLimit(1))
					{
						exceedTotalPlateaus = true;
					}
				}
			}
			else if (ampStepType == "Amp. 2-Step")
			{
				if (selectedSegment.Plateaus.Count < 2 && ExceedTotalPlateauLimit(1))
				{
					exceedTotalPlateaus = true;
				}
			}

			if (exceedTotalPlateaus && ShowMessageBoxAction != null)
			{
				// The warning stops the change before anything is removed or published.
				ShowMessageBoxAction(string.Format(LocalizationManager.GetLocalizedString("TotalPlateau150")), LocalizationManager.GetLocalizedString("UnableToAddPlateau"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
				return;
			}

			// The index is taken before the old segment is removed, so AddSegment inserts the
			// replacement at the old position.
			int index = GetSegmentVMIndexWithoutNewSegmentPreview(selectedSegment);
			ThermalProfileProtocolSegment newThermalProfileSegment = null;
			switch (ampStepType)
			{
				case "Amp. 2-Step":
					newThermalProfileSegment = GetNewSegmentModel("Amp. 2-Step");
					break;
				case "Amp. 3-Step":
					newThermalProfileSegment = GetNewSegmentModel("Amp. 3-Step");
					break;
			}

			if (newThermalProfileSegment != null)
			{
                // Replacement is remove-then-add. Segment_Removed also clears SelectedSegment and
                // drops any preview segment.
                Segment_Removed(selectedSegment);

                m_thermalProfileSetupScreenModel.AddSegment(index, newThermalProfileSegment);
			}

			// Published whenever the limit check passes, whether or not a segment was replaced.
			m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Publish(
				"NumberOfCyclesRequested");
		}


		/// <summary>
		/// Removes the last selected plateau.
		/// </summary>
		private void RemoveSelectedPlateau()
		{
			// Only a plateau that is still selected can be removed.
			if (m_lastSelectedPlateau == null || !m_lastSelectedPlateau.IsSelected)
			{
				return;
			}

			IsChanged = true;

			SegmentViewModel selectedSegment = m_lastSelectedPlateau.ParentSegment;

			int index = Segments.IndexOf(selectedSegment);
            // Converts the view index to a protocol index: a preview before the segment shifts it
            // by one. For example, a preview at 1 and the segment at 3 gives protocol index 2.
            if (m_newSegmentPreviewIndex != -1 && m_newSegmentPreviewIndex < index)
            {
                index--;
            }

			int plateauIndex = selectedSegment.Plateaus.IndexOf(m_lastSelectedPlateau);

            IThermalProfileProtocolSegment selectedThermalProfileSegment = null;
            selectedThermalProfileSegment = m_thermalProfileSetupScreenModel.ThermalProfileProtocol.GetSegment(index);

            // Plateaus are read from the odd positions of IntervalList, 2k+1, so plateau 2 is
            // element 5.
            IThermalProfileProtocolPlateau removingPlateau = selectedThermalProfileSegment.IntervalList[plateauIndex * 2 + 1] as IThermalProfileProtocolPlateau;

			// delete plateau if there are more than one plateau in segment (each plateau comes with its own ramp)
            if (m_lastSelectedPlateau.ParentSegment.TotalIntervals > 2)
            {
                // The ramp before the plateau is removed with it, so the segment keeps its
                // ramp-plateau pairing.
                selectedThermalProfileSegment.RemovePlateauAndRamp(removingPlateau, removingPlateau.PreviousRamp);		
			}
			// simply remove segment if it is the last ramp available
			else
			{
				// A segment with only this plateau is removed whole. If the segment is still
				// present afterwards, the melt warning was cancelled, and nothing may be disposed.
				Segment_Removed(selectedSegment);
				if (Segments.Contains(selectedSegment))
				{
					return;
				}
			}

			// Reached in both the plateau and whole-segment paths, before the removed intervals
			// are disposed.
			m_eventAggregator.GetEvent<UpdateDataCollectionEvent>().Publish(ExperimentService.SelectedExperimentKey);

			// ClosingExperimentKey holds this Key only while the ramp and plateau are disposed,
			// mirroring the bracket around RemoveSegment in Segment_Removed.
			m_experimentService.ClosingExperimentKey = Key;
            removingPlateau.PreviousRamp.Dispose();
            removingPlateau.Dispose();
			m_experimentService.ClosingExperimentKey = null;
		}

		#endregion Commands

		#region Methods

        /// <summary>
        /// Writes the marker into the analysis criteria. Melt segments go to SetMeltSegmentData and
        /// the others to SetSegmentData, and an unselected marker clears its slot with -1, -1 while
        /// keeping its element type.
        /// </summary>
        protected override void UpdateDataMarkerSelection(int segmentViewModelIndex, MiniThermalProfileDataMarker dataMarker)
		{
            if (dataMarker!=null && m_plateRunScreenSetModel != null &&
                m_plateRunScreenSetModel.AnalysisScreenModel != null &&
                m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                // Unselect and clear the current selected segment element.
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

        /// <summary>
        /// Removes a segment.
        /// </summary>
        /// <param name="segment">The segment.</param>
        private void Segment_Removed(SegmentViewModel segment)
        {
            // A view model that is not in Segments is ignored, so removing the same segment twice
            // is a no-op the second time.
            if (Segments.IndexOf(segment) == -1)
            {
                return;
            }

            IsChanged = true;

            // New segment scenario
            if (segment.IsNewSegment)
            {
                // A preview segment exists only in Segments, so it is dropped there and its
                // preview model disposed without touching the protocol.
                Segments.Remove(segment);
                NewSegmentPreviewIndex = -1;
                DisposePreviewSegmentModel();
            }
            // Remove real segment scenario
            else
            {
                if (m_thermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    ProtocolType protocolType = m_plateRunScreenSetModel.OriginalProtocolType;
                    // The warning applies only when the original protocol is HRM or Thermal, the
                    // removed segment is a melt segment, and no other melt segment remains.
                    if (protocolType == ProtocolType.HRM || protocolType == ProtocolType.Thermal)
                    {
                        if (segment.SegmentType == SegmentType.Melt)
                        {
                            if (!Segments.Any(d => d.SegmentType == SegmentType.Melt && d != segment) && ShowAddRemoveMeltSegmentWarningMessage != null)
                            {
                                MessageBoxCustomResult result;
                                // A resolution of exactly 0.2 in a Thermal protocol selects the
                                // HRM melt message and buttons. Every other case gets the standard
                                // melt message.
                                if (segment.Resolution == 0.2 &&
                                    protocolType == ProtocolType.Thermal)
                                {
                                    result = ShowAddRemoveMeltSegmentWarningMessage(
                                        string.Format(LocalizationManager.GetLocalizedString("ChangeMeltSegmentWarningMessage"), ExperimentInfoUtil.GetExperimentType(protocolType)),
                                        LocalizationManager.GetLocalizedString("RemoveHRMMeltSegment"),
                                        MessageBoxCustomButton.RemoveHRMMeltSegmentCancel,
                                        MessageBoxCustomIcon.Warning);
                                }
                                else
                                {
                                    result = ShowAddRemoveMeltSegmentWarningMessage(
                                        string.Format(LocalizationManager.GetLocalizedString("RemoveMeltStandardSegmentWarningMessage"), ExperimentInfoUtil.GetExperimentType(protocolType)),
                                        LocalizationManager.GetLocalizedString("RemoveMeltSegment"),
                                        MessageBoxCustomButton.RemoveMeltSegmentCancel,
                                        MessageBoxCustomIcon.Warning);
                                }
                                // Cancel cancels the removal; any other result continues with it.
                                if (result == MessageBoxCustomResult.Cancel)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    // Remove new segment preview for amplification steps only
                    if (m_newSegmentPreviewIndex >= 0)
                    {
                        // The preview is dropped before Segments.IndexOf(segment) is read below,
                        // so the index passed to RemoveSegment matches the protocol.
                        Segments.RemoveAt(m_newSegmentPreviewIndex);
                    }

                    SelectedSegment = null;

                    // ClosingExperimentKey brackets only the model removal and is reset to null
                    // right after.
                    m_experimentService.ClosingExperimentKey = Key;
                    m_thermalProfileSetupScreenModel.RemoveSegment(Segments.IndexOf(segment));
                    m_experimentService.ClosingExperimentKey = null;

                    // Forgets the last selected plateau if it belonged to the removed segment,
                    // which disables RemovePlateauCommand for it.
                    if (m_lastSelectedPlateau != null && m_lastSelectedPlateau.ParentSegment == segment)
                    {
                        m_lastSelectedPlateau = null;
                    }

                    if (segment != null)
                    {
                        // Detaching stops the removed view model from raising remove, select or
                        // deselect events into this instance.
                        UnsubscribeEventsForSegment(segment);
                    }
                }
            }

            // Published on every path past the not-found check, including the preview path, but
            // not after a cancelled melt warning.
            m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Publish(
                "NumberOfCyclesRequested");
        }

		#endregion
	}
}
