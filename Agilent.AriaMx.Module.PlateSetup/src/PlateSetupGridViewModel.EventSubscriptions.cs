/*
 * Connects the plate setup grid view model to Prism event-aggregator events and answers the
 * requests that come back from them. Every subscription is filtered to this instance's Key, and
 * image counting also requires a matching screen and plate index. The handlers refresh well and
 * dye visibility after undo/redo, recolour dyes, switch well labels, toggle Cq display, start a
 * background worker that refreshes raw data plots, and answer plate setup data requests with a
 * flat list of well/dye rows. Subscription tokens are kept in fields, and in compliance mode two
 * extra subscriptions track run status and recompute the read-only state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.PlateRunData;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Agilent.AriaMx.UndoRedo;
using System.Linq;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew;


namespace Agilent.AriaMx.Module.PlateSetup
{
	/// <summary>
	/// The view model of the PlateSetupGrid screen.
	/// </summary>
	public partial class PlateSetupGridViewModel : PlateSetupGridBase, IAddPowerPointSlide, 
               INotifyAction
	{
        #region Methods

        protected override void InitializeAggregateEvents()
        {
	        // The base subscriptions are registered first, so base-class handlers exist before
	        // these are added.
	        base.InitializeAggregateEvents();

            // The third Subscribe argument is true on every subscription here, so Prism holds
            // strong references to these handlers.
            m_undoRedoTriggeredEventToken = m_eventAggregator
                .GetEvent<UndoRedoTriggeredEvent>()
                .Subscribe(p =>
                {
	                // The payload flag is true while an undo or redo is in progress and false once
	                // it ends, so this handler runs at both points.
	                m_isPerformingUndoRedo = p.Value;

					// Visibility is only recomputed after the undo/redo has finished and only when
					// the grid is showing something. While the operation runs, or in None mode,
					// wells keep their current visibility.
					if (!m_isPerformingUndoRedo && OriginalWellDisplayMode != WellDisplayMode.None)
	                {
						// to update well selection
						foreach (var well in WellCollection)
						{
							// A well is hidden when its type abbreviation appears in this plate's
							// well type filter list, which is looked up by PlateIndex. For
							// example, if the list for plate 0 holds a well's abbreviation, every
							// well of that type on plate 0 becomes invisible.
							well.IsVisible = !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[PlateIndex]
																					.Contains(well.WellTypeAbbreviation);
							foreach (var dye in well.Dyes)
							{
								// A dye slot with no assigned name is always hidden. A named dye
								// is hidden only if its name is in this plate's dye filter.
								if (!string.IsNullOrEmpty(dye.AssignedDyeName))
									dye.IsVisible = !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex]
										.Contains(dye.AssignedDyeName);
							    else
							        dye.IsVisible = false;
							}
						}
	                }

                    // The replicate check runs on every undo/redo notification, including the
                    // start one, whatever the display mode is.
                    CheckForReplicateError();
                },
                ThreadOption.PublisherThread,
                true,
                p => p.Key == Key);

            // A change to the selected well or dye is turned into a plate setup changed
            // notification on the UI thread.
            m_selectedWellDyeChangedToken = m_eventAggregator
                .GetEvent<SelectedWellDyeChangedEvent>()
                .Subscribe(p => PublishPlateSetupChangedEvent(), 
                            ThreadOption.UIThread, 
                            true,
                            p => p.Key == Key);

            // This works as a request/response pair. Because the handler runs on the publisher
            // thread, the requester's payload is already filled by the time its own Publish call
            // returns, and the answer is also published under this Key.
            m_getPlateSetupDataToken = m_eventAggregator
                .GetEvent<GetPlateSetupDataEvent>()
                .Subscribe(p =>
                {
                    // The payload's collection is replaced by a newly built one rather than filled
                    // in place.
                    p.Value.PlateSetupDataCollection = FillPlateSetupData(p.Value.PlateSetupDataCollection);
                    m_eventAggregator.GetEvent<PlateSetupDataAvailableEvent>()
                        .Publish(new KeyValuePair<string, PlateSetupData>(Key, p.Value));
                },
                    ThreadOption.PublisherThread,
                    true,
                    p => p.Key == Key);

            m_updateDyeBrushToken = m_eventAggregator
                .GetEvent<UpdateTargetColorEvent>()
                .Subscribe(p =>
                    { 
                        
                        // rebind the wells to update dye brush
                        foreach (var item in WellCollection)
                        {
                            foreach (var dye in item.Dyes)
                            {
                                // Each dye recomputes its own colour. The changed notification
                                // then goes out only after every well has been refreshed.
                                dye.RefreshDyeColor();
                            }
                        }
                        PublishPlateSetupChangedEvent(); 
                    },
                    ThreadOption.PublisherThread,
                    true,
                    p => p.Key == Key);

            // The filter needs all three to match. For example, PlateIndex 2 only accepts a
            // PlotKey of "2" on the same major screen with the same Key.
            m_reportImageAmountToken = m_eventAggregator
                .GetEvent<ReportImageAmountEvent>()
                .Subscribe(p =>
                    {
                        // Without a PowerPoint service the event is ignored and no image count is
                        // reported.
                        if (PowerPointService != null)
                        {
                            GetUniqueDyes();
                            GetUniqueWells();

                            // pass count to interface for images imported to create slides properly
                            m_addImageInPowerPointConsolidatedSlide = false;
                            // A count of one image is reported, with consolidated-slide placement
                            // turned off. The legend flag is then reset.
                            PowerPointService.ReportImageQuantity(1, m_addImageInPowerPointConsolidatedSlide);
                            m_isLegend = false;
                        }
                    },
                    ThreadOption.PublisherThread,
                    true,
                    p => p.Key == Key &&
                         m_majorScreen == p.MajorScreen &&
                         PlateIndex.ToString() == p.PlotKey);

            // plate setup change the button row and column text size
	        m_plateButtonRowColumnChangedToken = m_eventAggregator
		        .GetEvent<PlateButtonRowColumnChangedEvent>()
		        .Subscribe(p => PlateButtonRowColumnFontSize = p.Value, ThreadOption.UIThread, true,
			        p => p.Key == Key);

            // New data is here for all plots
            m_importInstrumentDataChangedToken = m_eventAggregator
				.GetEvent<LoadImportInstrumentDataChangedEvent>()
                .Subscribe(p =>
                {
                    // The handler is skipped when there is no single-plate run model to attach to.
                    if (m_plateRunScreenSetModel == null) 
                        return;

                    // Handlers are removed before they are added again, so repeated import events
                    // never stack duplicate handlers. Removing a handler that was never attached
                    // has no effect in C#.
                    m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
                    m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
                    m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged -= PlateRunInstrumentData_InstrumentDataStructureChanged;

                    m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
                    m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged += PlateRunInstrumentData_InstrumentDataChanged;
                    m_plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged += PlateRunInstrumentData_InstrumentDataStructureChanged;

                    // The worker is created once, on the first import event, and reused after
                    // that. Its handlers are wired only at creation.
                    if (m_updateRawDataPlotWorker == null)
                    {
                        m_updateRawDataPlotWorker = new BackgroundWorker();
                        m_updateRawDataPlotWorker.WorkerSupportsCancellation = true;

                        m_updateRawDataPlotWorker.DoWork += UpdateRawDataPlotWorker_DoWork;
                        m_updateRawDataPlotWorker.RunWorkerCompleted += UpdateRawDataPlotWorker_RunWorkerCompleted;
                    }

                    // RunWorkerAsync throws InvalidOperationException on a busy worker. If a
                    // refresh is already running, this event does not queue another one.
                    if (m_updateRawDataPlotWorker != null && !m_updateRawDataPlotWorker.IsBusy)
                    {
                        m_updateRawDataPlotWorker.RunWorkerAsync();
                    }
                },
				ThreadOption.UIThread,
				true,
				p => p.Key == Key);

			m_normalizerDyeChangedToken = m_eventAggregator
				.GetEvent<NormalizerDyeChangedEvent>()
				.Subscribe(p =>
					{
						// A change to the normalizer dye can alter replicate results, so the
						// replicate check is run again.
						CheckForReplicateError();
					},
					ThreadOption.UIThread,
					true,
					p => p.Key == Key);

			// This event's payload is the key itself, which is why the filter compares it directly
			// with Key.
			m_savePostRunExperimentCompletedEventToken = m_eventAggregator
				.GetEvent<SavePostRunExperimentCompletedEvent>()
				.Subscribe(p =>
				{
					// The model is refreshed before the null check, so it is updated even when
					// there is no single-plate model.
					PostUpdateForNewMultiPlateRunScreenSetModel();

					if (m_plateRunScreenSetModel == null)
						return;

				    // The worker only exists once an import event has created it. Until then, a
				    // completed save does not refresh the plots.
				    if (m_updateRawDataPlotWorker != null && !m_updateRawDataPlotWorker.IsBusy)
				    {
				        m_updateRawDataPlotWorker.RunWorkerAsync();
				    }
				},
				ThreadOption.UIThread,
				true,
				p => p == Key);

			m_changeWellNameToken = m_eventAggregator
				.GetEvent<ChangeWellNameEvent>()
				.Subscribe(p =>
				{
					if (p.Value == WellNameDisplayLabel.WellType)
					{
						// WellCollection is indexed in step with PlateProtocolModel, so both must
						// cover at least WellCount wells in the same order.
						for (var i = 0; i < PlateProtocolModel.WellCount; i++)
						{
							if (PlateProtocolModel[i].WellType != null)
							{
								WellCollection[i].WellTypeDisplayName = PlateProtocolModel[i].WellType.Abbreviation;
								WellCollection[i].IsWellNamesToDisplay = WellNameDisplayLabel.WellType;
							}
							else
							{
								// A well without a type gets a null label, but it still switches
								// to well type mode so that all wells share one mode.
								WellCollection[i].WellTypeDisplayName = null;
								WellCollection[i].IsWellNamesToDisplay = WellNameDisplayLabel.WellType;
							}
						}
					}
					else if (p.Value == WellNameDisplayLabel.WellName)
					{
						for (var i = 0; i < PlateProtocolModel.WellCount; i++)
						{
							WellCollection[i].WellTypeDisplayName = PlateProtocolModel[i].WellNamesToDisplay ;
							WellCollection[i].IsWellNamesToDisplay = WellNameDisplayLabel.WellName;
						}
					}
					else
					{
						// Any label choice other than WellType or WellName falls through to
						// showing the custom sample name.
						for (var i = 0; i < PlateProtocolModel.WellCount; i++)
						{
							WellCollection[i].WellTypeDisplayName = PlateProtocolModel[i].CustomWellName;
							WellCollection[i].IsWellNamesToDisplay = WellNameDisplayLabel.SampleName;
						}
					}
				},
				ThreadOption.UIThread,
				true,
				p => p.Key == Key);

			m_updateShowCqToken = m_eventAggregator
				.GetEvent<ShowCqChangedEvent>()
				.Subscribe(p =>
				{
					// Outside AnalysisData mode the toggle is ignored, and IsShowCq keeps its
					// previous value.
					if (OriginalWellDisplayMode == WellDisplayMode.AnalysisData)
					{
						IsShowCq = p.Value;
						UpdateDisplayWells();
					}
				},
				ThreadOption.UIThread,
				true,
				p => p.Key == Key);

			// These two subscriptions exist only in compliance mode. Outside it, their token
			// fields are left unassigned by this method.
			if (ApplicationConfigurations.InComplianceMode)
			{
				m_experimentReadOnlyStateChangedEventToken = m_eventAggregator
					.GetEvent<ExperimentReadOnlyStateChangedEvent>()
					.Subscribe(p =>
						{
							UpdateExperimentReadonlyState();
						},
						ThreadOption.UIThread,
						true,
						p => p.Key == Key);

				m_experimentRunStatusChangedEventToken = m_eventAggregator
					.GetEvent<ExperimentRunStatusChangedEvent>()
					.Subscribe(p =>
						{
							switch (p.Value)
							{
								// Failure is grouped with queued and started, so a failed run
								// still counts as running and keeps the experiment read-only.
								case PlateRunState.Failure:
								case PlateRunState.QueuedForRun:
								case PlateRunState.Started:
									IsExperimentRunning = true;
									break;
								default:
									IsExperimentRunning = false;
									break;
							}

							UpdateExperimentReadonlyState();
						},
						ThreadOption.UIThread,
						true,
						p => p.Key == Key);
			}
		}

		private void UpdateExperimentReadonlyState()
		{
			// GetComplianceExperiment's result is cast with as, so any other type, or no result,
			// gives null and falls to the running-only branch.
			var complianceExperimentInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;

		    // The experiment is read-only if either the compliance record says so or a run is in
		    // progress. Without a record, only the running state counts.
		    IsExperimentReadonly = complianceExperimentInfo != null
		        ? complianceExperimentInfo.IsExperimentReadonly || IsExperimentRunning
		        : IsExperimentRunning;
        }

		/// <summary>
		/// This function fill the plate setup data wit samples
		/// </summary>
		/// <param name="plateSetupData"></param>
		/// <returns></returns>
		private ObservableCollection<PlateSetupData> FillPlateSetupData(ObservableCollection<PlateSetupData> plateSetupData)
		{
			// this should have been empty, clearing anyway to make sure
			if (plateSetupData != null && plateSetupData.Count > 0)
				plateSetupData.Clear();

			// The rows are built in a new collection, and that collection is what the caller gets
			// back.
			ObservableCollection<PlateSetupData> samples = new ObservableCollection<PlateSetupData>();

            // All plates in the multi-plate model are walked, not just the one at PlateIndex.
            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
			{
				var singlePlateRunScreenSetModel = m_multiPlateRunScreenSetModel[i];
			    // A plate is skipped if any model in the chain is null, it has no wells or no
			    // default optical paths, or its name is in the experiment filter.
			    if (singlePlateRunScreenSetModel != null && 
                    singlePlateRunScreenSetModel.AnalysisScreenModel != null && 
                    singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel != null && 
                    singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol != null &&
					singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ElementCount > 0 && 
                    singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList != null &&
					singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count > 0 && 
                    !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ExperimentFilter.Contains(singlePlateRunScreenSetModel.Name))
			    {
			        for (int j = 0; j < singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ElementCount; j++)
			        {
			            // Only wells marked in ShallowPlateSelection produce rows.
			            if (singlePlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection[j])
			            {
			                for (int k = 0;
			                    k <
			                    singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                        .OpticalPathList.ElementCount;
			                    k++)
			                {
			                    // A row needs both a well type and a target assigned to optical
			                    // path k. Empty dye slots and untyped wells are left out.
			                    if (singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j].WellType != null &&
			                        !string.IsNullOrEmpty(
			                            singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                [k].AssignedDyeName))
			                    {
			                        PlateSetupData plateSetupDataItem = new PlateSetupData();
			                        plateSetupDataItem.Replicate =
			                            singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                .ReplicateIndex;
			                        plateSetupDataItem.Well =
			                            singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol
			                                .GetWellIdentifier(j);
			                        plateSetupDataItem.WellType =
			                            (singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                .WellType).ToString();
			                        // Dye comes from the plate-level default optical path at the
			                        // same index k, while Target is the name assigned to that path
			                        // on this well.
			                        plateSetupDataItem.Dye =
			                            singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[k].DyeName;
			                        plateSetupDataItem.Target =
			                            singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                [k].AssignedDyeName;
			                        if (singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                .CustomWellName != string.Empty ||
			                            singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                .CustomWellName != null)
			                        {
			                            plateSetupDataItem.SampleName =
			                                singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                    .CustomWellName;
			                        }
			                        if (singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                .WellNamesToDisplay != string.Empty ||
			                            singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                .WellNamesToDisplay != null)
			                        {
			                            plateSetupDataItem.WellNamesToDisplay =
			                                singlePlateRunScreenSetModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[j]
			                                    .WellNamesToDisplay;
			                        }
			                        plateSetupDataItem.PlateName = singlePlateRunScreenSetModel.Name;
			                        // PathIndex is the one-based plate position, while WellIndex
			                        // stays zero-based. For example, the second plate's well 5
			                        // with two assigned paths yields two rows, each with PathIndex
			                        // 2 and WellIndex 5.
			                        plateSetupDataItem.PathIndex = i + 1;
			                        plateSetupDataItem.WellIndex = j;
			                        samples.Add(plateSetupDataItem);
			                    }
			                }
			            }
			        }
                }
			}

			return samples;
		}

		#endregion Methods
	}
}
