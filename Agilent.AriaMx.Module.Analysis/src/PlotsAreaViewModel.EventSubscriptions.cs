/*
 * Wires this plots area to Prism event-aggregator messages so other parts of the application can
 * drive it: reset thresholds and graphs, export data, feed report and PowerPoint images, change
 * plot selection, arrangement and analysis mode, and toggle between single-plate and
 * multi-experiment views. Nearly every subscription filters on the payload key matching this view
 * model's Key, so several open experiments do not react to each other's messages. Each
 * subscription keeps a strong reference and stores its token in a field, so the handlers stay
 * alive until they are unsubscribed through those tokens. The handlers share PlotCtrlList,
 * VisiblePlotList, CurrentArrangeMode and several guard flags, which is why their order and flag
 * checks matter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Interfaces;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// This Class stores the specific view models for the plots area.
    /// </summary>
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        #region Methods override
        /// <summary>
        /// Initializes event aggregate event handlers.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // The base subscriptions are set up first, so the handlers below are added on top of
            // them rather than replacing them.
            base.InitializeAggregateEvents();

            // The payload's Value is passed to ResetThreshold; messages for other keys are dropped
            // by the filter.
            m_resetThresholdControlSettingsEventToken = m_eventAggregator.GetEvent<ResetThresholdControlSettingsEvent>().Subscribe((n) => ResetThreshold(n.Value), ThreadOption.UIThread, true, (n) => n.Key == Key);

            //For converted from
            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe((n) => PostUpdateForNewMultiPlateRunScreenSetModel(), ThreadOption.UIThread, true, (n) => n.Key == Key);
            // The filter compares the payload itself with Key, not a Key property. Teardown runs
            // on a background thread: handlers are unsubscribed before plots are disposed and
            // state is cleaned, so no further event can reach plots that are being disposed.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe((n) =>
            {
                UnsubscribeEventHandlers();
                DisposePlots();
                CleanUp();
            }, ThreadOption.BackgroundThread, true, (n) => n == Key);

            // Export data is gathered on a background thread, so the UI is not blocked while plot
            // data is collected.
            m_exportDataEventToken = m_eventAggregator.GetEvent<ExportDataEvent>().Subscribe((n) => SendPlotsExportData(n.Value), ThreadOption.BackgroundThread, true, (n) => n.Key == Key);
            // Report image requests are answered off the UI thread through GetPlotImageData.
            m_getPlotImageEventToken = m_eventAggregator.GetEvent<GetPlotsReportDataEvent>().Subscribe((n) => 
                {
                    GetPlotImageData(n);
                },
                ThreadOption.BackgroundThread, true, (n) => n.Key == Key);
            // The graph reset runs on the UI thread because it changes what the plots display.
            m_resetGraphToken = m_eventAggregator.GetEvent<ResetGraphEvent>().Subscribe((n) => OnResetGraphNotification(), ThreadOption.UIThread, true, (n) => n.Key == Key);
            // A plot's saved window location changed (for example by undo): the plots take the saved locations again.
            m_plotWindowLocationDataChangedToken = m_eventAggregator.GetEvent<PlotWindowLocationDataChangedEvent>().Subscribe((n) => RetrievePlotWindowLocationData(), ThreadOption.UIThread, true, (n) => n.Key == Key);
            // Starts a PowerPoint export round: the filter also requires the Analysis major
            // screen, so requests from other screens are ignored.
            m_reportImageAmountToken = m_eventAggregator.GetEvent<ReportImageAmountEvent>().Subscribe((n) =>
            {
                // The pending-tag list is created lazily here so the ReturnPlotImageEvent handler
                // has a list to check once images start coming back.
                if (m_imageList == null)
                {
                    m_imageList = new List<string>();

                }
                // The plot counter restarts at 1 for each new export round.
                m_plotCount = 1;
                // Without a PowerPoint service the round still resets its state but reports no
                // image count.
                if (PowerPointService != null)
                {
                    PowerPointService.ReportImageQuantity(GetTotalImages(n.PlotType, n.PlotKey), false);
                }
            }, ThreadOption.BackgroundThread, true, (n) => n.Key == Key && n.MajorScreen == MajorScreen.Analysis);
            // Handles each image sent back for the export round; only images whose tag is still
            // pending are added to the presentation.
            m_returnPlotImageToken = m_eventAggregator.GetEvent<ReturnPlotImageEvent>().Subscribe((n) =>
            {
                if (m_imageList.Contains(n.Value.Tag))
                {
                    AddToPowerPoint(n.Value);
                    // A legend image leaves its tag pending, so the plot's own image with the same
                    // tag can still be added afterwards; a non-legend image takes the tag out, so
                    // a repeat of it is ignored.
                    if (!n.Value.IsLegend)
                    {
                        m_imageList.Remove(n.Value.Tag);
                    }
                }
            }, ThreadOption.BackgroundThread, true, (n) => n.Key == Key);
            // This filter checks only ShowProgress, not the key, so the handler tests inside
            // whether this view model belongs to the selected experiment.
            m_updateProgressBarToken = m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Subscribe((n) =>
                 {
                     if (Key == m_experimentService.SelectedExperimentKey)
                     {
                         foreach (var plotsChildControlViewModel in PlotCtrlList)
                         {
                             // While progress is shown, every plot that is both visible and
                             // selected is deselected, and SetPlotControlViewModelSelected is
                             // called so the change propagates beyond the flag itself.
                             if (plotsChildControlViewModel.IsVisible && plotsChildControlViewModel.IsSelected)
                             {
                                 plotsChildControlViewModel.IsSelected = false;
                                 SetPlotControlViewModelSelected(plotsChildControlViewModel);
                             }
                         }
                     }
                 }, ThreadOption.UIThread, true, (n) => n.ShowProgress);
            // Title edits are applied on the UI thread because they change bound properties.
            m_modifyGraphTitleToken = m_eventAggregator.GetEvent<ModifyGraphTitleEvent>().Subscribe((n) => ModifyGraphTitle(n.Value), ThreadOption.UIThread, true, (n) => n.Key == Key);

            // Puts an error message on the first plot of the matching type that fits the message;
            // the break stops after that one plot.
            m_plotsErrorMessageDataChangedToken = m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Subscribe((n) =>
            {
                foreach (var plotsChildControlViewModel in PlotCtrlList)
                {
                    if (plotsChildControlViewModel.PlotType == n.Value.PlotType)
                    {
                        // For multi-experiment types a message must be non-null and its analysis
                        // mode must equal the plot's mode before any plot is changed.
                        if (IsMultipleExperimentsType)
                        {
                            if (n.Value.ErrorMessage != null && n.Value.AnalysisMode == plotsChildControlViewModel.AnalysisMode)
                            {
                                // Experiment mode matches on plate index and Target mode on target
                                // name. For example, a message for plate 2 in Experiment mode
                                // skips a plot whose content shows plate 1.
                                if ((n.Value.AnalysisMode == AnalysisMode.Experiment &&
                                    ((PlotsControlViewModelBase)plotsChildControlViewModel.Content).PlateIndex == n.Value.PlateIndex) ||
                                    (n.Value.AnalysisMode == AnalysisMode.Target && 
                                    ((PlotsControlViewModelBase)plotsChildControlViewModel.Content).TargetName == n.Value.TargetName))
                                {
                                    plotsChildControlViewModel.ChartMessage = n.Value.ErrorMessage;
                                    break;
                                }

                                else if (n.Value.AnalysisMode == AnalysisMode.Consolidated)
                                {
                                    plotsChildControlViewModel.ChartMessage = n.Value.ErrorMessage;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // For other experiment types the first plot of the type gets the
                            // message, null included, which clears an earlier message.
                            plotsChildControlViewModel.ChartMessage = n.Value.ErrorMessage;
                            break;
                        }
                    }
                }
            }, ThreadOption.UIThread, true, (n) => n.Key == Key);

            // Applies a new plot selection to plot visibility.
            m_plotsSelectionChangedToken = m_eventAggregator.GetEvent<PlotsSelectionChangedEvent>().Subscribe((n) =>
            {
                // Selection changes are ignored while plots are being initialized or saved
                // locations are being restored, so those steps are not overridden by their own
                // side effects.
                if (!m_isInitializePlot && !m_isRetrivingPlotLocationData)
                {
                    if (!IsMultipleExperimentMode)
                    {
                        SetPlotsVisibility(n.Value);
                    }
                    else
                    {
                        // In multi-experiment mode the flag is raised only for the duration of
                        // SetPlotsVisibility, so code reached from that call can tell a user
                        // selection change from other visibility changes.
                        m_isPlotSelectionChanged = true;
                        SetPlotsVisibility(n.Value);
                        m_isPlotSelectionChanged = false;
                    }
                }

            }, ThreadOption.UIThread, true, (n) => n.Key == Key);

            // Reacts to a change of plot arrangement mode.
            m_plotArrangeModeToken = m_eventAggregator.GetEvent<PlotArrangeModeChangeEvent>().Subscribe((n) =>
            {
                // While saved locations are being restored, arrangement changes are ignored so the
                // restored layout stays as it is.
                if (m_isRetrivingPlotLocationData)
                {
                    return;
                }

                // In single-experiment mode, when the visible-type list and the plot list differ
                // in size, plots whose type is no longer listed are dropped. They are collected
                // first and removed afterwards, because removing from PlotCtrlList while
                // enumerating it would throw.
                if (!IsMultipleExperimentMode && (VisiblePlotList.Count != PlotCtrlList.Count) && PlotCtrlList.Count > 0)
                {
                    var plotsToRemove = new Collection<PlotsChildControlViewModel>();
                    foreach (var child in PlotCtrlList)
                    {
                        if (!VisiblePlotList.Exists(p => p == child.PlotType))
                        {
                            plotsToRemove.Add(child);
                        }
                    }

                    foreach (var remPlot in plotsToRemove)
                    {
                        // A removed plot that is currently selected is hidden first, so the
                        // selected plot is not left visible after it leaves the list.
                        if (SelectedChild == remPlot)
                        {
                            remPlot.IsVisible = false;
                        }

                        PlotCtrlList.Remove(remPlot);

                        // Both property-changed handlers are detached and the content cleaned up,
                        // so a removed plot no longer raises changes into this view model.
                        var plotViewModel = remPlot.Content as PlotsControlViewModelBase;
                        plotViewModel.PropertyChanged -= Child_PropertyChanged;
                        var contentViewModel = remPlot.Content as PlotsControlViewModelBase;
                        if (contentViewModel != null)
                        {
                            contentViewModel.PropertyChanged -= PlotViewModel_PropertyChanged;
                        }
                        (plotViewModel as ICleanable)?.CleanUp();
                    }
                }
              
                // Manual arrangements are only recorded; they do not add or hide plots.
                if (n.Value == PlotArrangementMode.Mode_Manual_Cascade || n.Value == PlotArrangementMode.Mode_Manual_Default)
                {
                    CurrentArrangeMode = n.Value;
                    return;
                }

                // Picking the current mode again changes nothing.
                if (CurrentArrangeMode == n.Value)
                {
                    return;
                }

                // Both counts come from GetTotalVisiblePlot for their modes, and the difference
                // tells how many plots to show or hide.
                var prevArrangeTotalPlot = GetTotalVisiblePlot(CurrentArrangeMode);
                var currArrangeTotalPlot = GetTotalVisiblePlot(n.Value);

                // For example, switching to a mode that shows 4 plots while 4 are already visible
                // only records the new mode.
                if (PlotCtrlList.Where(x => x.IsVisible).Count() == currArrangeTotalPlot)
                {
                    // not to update again if same number of shown plots
                    CurrentArrangeMode = n.Value;
                    return;
                }

                // The flag stays raised while visibility is adjusted; the analysis-mode handler
                // reads it and skips publishing TotalPlotVisibilityChangeEvent during that time.
                m_isSetFromPlotVM = true;

                // A positive difference shows plots and a negative one hides them: going from 2 to
                // 4 passes +2, and from 4 to 1 passes −3. In multi-experiment mode no plots are
                // added or hidden; only the mode is recorded.
                if (prevArrangeTotalPlot < currArrangeTotalPlot && !IsMultipleExperimentMode) //show more charts
                {
                    SetPlotVisibility((currArrangeTotalPlot - prevArrangeTotalPlot));
                }
                else if (prevArrangeTotalPlot > currArrangeTotalPlot && !IsMultipleExperimentMode) //hide some charts
                {
                    SetPlotVisibility((currArrangeTotalPlot - prevArrangeTotalPlot));
                }

                CurrentArrangeMode = n.Value;
                m_isSetFromPlotVM = false;

            }, ThreadOption.UIThread, true, (n) => n.Key == Key);

            // The visible-type list is replaced only when its count changes; a list with the same
            // count but different types leaves the current one in place.
            m_totalNumberOfPlotToken = m_eventAggregator.GetEvent<TotalNumberOfPlot>().Subscribe(n =>
             {
                 if (VisiblePlotList.Count != n.Value.Count())
                 {
                     VisiblePlotList = n.Value;
                 }
             }, ThreadOption.BackgroundThread, true, (n) => n.Key == Key);

            // Runs only for multi-experiment types. Item1 is the plot the change came from and
            // Item2 the new analysis mode.
            m_analysisModeChangedEventToken = m_eventAggregator.GetEvent<AnalysisModeChangedEvent>()
                .Subscribe((n) =>
                           {
                               var plot = n.Value.Item1;
                               // The loop indexes keys with ElementAt instead of foreach, so
                               // writing values into m_analysisModeList inside the loop does not
                               // disturb an open enumeration.
                               for (int i = 0; i < m_analysisModeList.Count; i++)
                               {
                                   var key = m_analysisModeList.Keys.ElementAt(i);

                                   // Standard curve and allele determination plots keep their
                                   // analysis mode and their existing plot views.
                                   if (key != Plots.StandardCurve && key != Plots.AlleleDetermination)
                                   {
                                       m_analysisModeList[key] = n.Value.Item2;

                                       // ToArray takes a snapshot, because the loop removes items
                                       // from PlotCtrlList and a lazy Where over it would fail
                                       // once the list changes.
                                       var filtered = PlotCtrlList.Where(plotsChildControlViewModel => plotsChildControlViewModel.PlotType == key).ToArray();
                                       foreach (var plotsChildControlViewModel in filtered)
                                       {
                                           var vmClean = plotsChildControlViewModel.Content as ICleanable;
                                           if (vmClean != null)
                                           {
                                               vmClean.CleanUp();
                                           }

                                           plotsChildControlViewModel.PropertyChanged -= Child_PropertyChanged;
                                           var contentViewModel = plotsChildControlViewModel.Content as PlotsControlViewModelBase;
                                           if (contentViewModel != null)
                                           {
                                               contentViewModel.PropertyChanged -= PlotViewModel_PropertyChanged;
                                           }
                                           PlotCtrlList.Remove(plotsChildControlViewModel);
                                       }
                                   }
                               }

                               // Fresh plot view models are generated for the changed plot and
                               // each is added as a child.
                               var plotVmList = GenerateNewPlots(plot, false);

                               for (int i = 0; i < plotVmList.Count; i++)
                               {
                                   CreateNewChild(plotVmList[i]);
                               }
                               
                               // The arrangement mode is recalculated for the new set of plots
                               // before it is published.
                               SetCurrentArrangeMode();

                               //Update the plot mode before updating the selected wells
                               if (!m_isSetFromPlotVM && m_eventAggregator != null)
                               {
                                   // The published mode has to be current before
                                   // UpdateSelectedPlot runs, as the existing comment requires.
                                   m_eventAggregator.GetEvent<TotalPlotVisibilityChangeEvent>().Publish(new KeyValuePair<string, PlotArrangementMode>(Key, CurrentArrangeMode));
                               }

                               UpdateSelectedPlot(plot);

                           }, ThreadOption.UIThread, true, (n) => n.Key == Key && IsMultipleExperimentsType);
            
            // Switches between showing only the selected experiment and the multi-experiment view.
            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>()
                .Subscribe((n) =>
                {
                    ShowSelectedExperimentDataOnly = n.Value;

                    // The old mode is kept so the rebuild below runs only when the mode actually
                    // changes.
                    var isMultipleExperimentMode = IsMultipleExperimentMode;
                    if (n.Value)
                    {
                        IsMultipleExperimentMode = false;
                        // A single-plate view counts one plot per plot type, while the
                        // multi-experiment view counts one per plate.
                        NoOfPlotExist = PlotTypeCount;
                    }
                    else
                    {
                        // Multi-experiment mode needs both a multi-experiment type and more than
                        // one plate: with a PlateCount of 1 it stays off.
                        IsMultipleExperimentMode = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;
                        NoOfPlotExist = PlateCount;
                    }

                    if (isMultipleExperimentMode != IsMultipleExperimentMode)
                    {
                        if (IsMultipleExperimentMode)
                        {
                            //For MEA, remember the previous non MEA visible plot of each type
                            m_previousVisibleChild.Clear();
                            foreach (var plotsChildControlViewModel in PlotCtrlList)
                            {
                                if (plotsChildControlViewModel.IsVisible)
                                {
                                    m_previousVisibleChild.Add(plotsChildControlViewModel.PlotType);
                                }
                            }
                        }
                        // The arrangement mode from before the rebuild is kept, because
                        // PopulateCharts and SetCurrentArrangeMode can change CurrentArrangeMode;
                        // it becomes PreviousArrangeMode on both paths below.
                        var pageArrangeMode = CurrentArrangeMode;
                        VisiblePlotList.Clear();

                        PopulateCharts();
                        if (SelectedChild != null)
                        {
                            var selectedChildPlotsType = SelectedChild.PlotType;
                            // Selection is restored to the plot type last selected in the mode
                            // being entered, and the type selected now is stored for the next
                            // toggle. Each mode keeps its own remembered type.
                            if (!IsMultipleExperimentMode)
                            {
                                foreach (var plotsChildControlViewModel in PlotCtrlList)
                                {
                                    plotsChildControlViewModel.IsSelected = plotsChildControlViewModel.PlotType == PreviousSelectedChildPlotsType;
                                    SetPlotControlViewModelSelected(plotsChildControlViewModel);
                                }

                                PreviousSelectedChildPlotsType = selectedChildPlotsType;
                            }
                            else
                            {
                                foreach (var plotsChildControlViewModel in PlotCtrlList)
                                {
                                    plotsChildControlViewModel.IsSelected = plotsChildControlViewModel.PlotType == PreviousMEASelectedChildPlotsType;
                                    SetPlotControlViewModelSelected(plotsChildControlViewModel);
                                }

                                PreviousMEASelectedChildPlotsType = selectedChildPlotsType;
                            }
                        }

                        SetCurrentArrangeMode();

                        // When a known previous mode (not Mode0) differs from the new one, leaving
                        // multi-experiment view hides plots not remembered as visible before it,
                        // and every plot's button status is refreshed.
                        if (PreviousArrangeMode != PlotArrangementMode.Mode0 && PreviousArrangeMode != CurrentArrangeMode)
                        {
                            if (!IsMultipleExperimentMode)
                            {
                                foreach (var child in PlotCtrlList)
                                {
                                    if (!m_previousVisibleChild.Any(i => i == child.PlotType))
                                    {
                                        child.IsVisible = false;
                                    }
                                    UpdatePlotButtonStatus(child, false);
                                }
                            }
                          
                            PreviousArrangeMode = pageArrangeMode;
                        }
                        else
                        {
                            PreviousArrangeMode = pageArrangeMode;
                        }

                        // The mode is announced only when the change did not come from the arrange
                        // handler or from restoring locations, so those steps do not get their own
                        // change echoed back.
                        if (!m_isSetFromPlotVM && !m_isRetrivingPlotLocationData && m_eventAggregator != null)
                        {
                            m_eventAggregator.GetEvent<TotalPlotVisibilityChangeEvent>().Publish(new KeyValuePair<string, PlotArrangementMode>(Key, CurrentArrangeMode));
                        }

                        // In multi-experiment view the first plot type whose saved state is
                        // visible becomes selected; if none is visible, Plots.None is passed.
                        if (IsMultipleExperimentMode)
                        {
                            Plots defaultPlot = Plots.None;
                            for (int i = 0; i < m_plotsVisibileStates.Count; i++)
                            {
                                var pair = m_plotsVisibileStates.ElementAt(i);
                                if (pair.Value)
                                {
                                    defaultPlot = m_plotsVisibileStates.ElementAt(i).Key;
                                    break;
                                }
                            }
                            UpdateSelectedPlot(defaultPlot);
                        }
                    }
                }, ThreadOption.UIThread, true, (n) => n.Key == Key);

            // Records the newly chosen plate.
            m_plateIndexChangedEventToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe(n =>
             {
                 SelectedPlateIndex = n.Value;

                 // Only the single-plate view rebuilds its charts for a plate change, since the
                 // multi-experiment view already shows every plate.
                 if (ShowSelectedExperimentDataOnly)  //Single plate view
                 {
                     PopulateCharts();
                     SetCurrentArrangeMode();
                 }
             }, ThreadOption.UIThread, true, (n) => n.Key == Key);

            // For IZoom interface
            m_resetZoomToken = m_eventAggregator.GetEvent<ResetZoomChangedEvent>().Subscribe((n) =>
            {
                // Zoom is reset only on the selected plot of the named type, and only when its
                // content supports IZoom.
                for (int i = 0; i < PlotCtrlList.Count; i++)
                {
                    if (PlotCtrlList[i].PlotType == n.Value)
                    {
                        var iZoom = PlotCtrlList[i].Content as IZoom;

                        if (iZoom != null && PlotCtrlList[i].IsSelected)
                        {
                            iZoom.ResetZoom();
                        }
                    }
                }
            }, ThreadOption.BackgroundThread, true, (n) => n.Key == Key);

	        // Answers a query for the active plot by publishing the selected plot's type with this
	        // Key; nothing is published when no plot is selected.
	        m_getActivePlotEventToken = m_eventAggregator.GetEvent<GetCurrentActivePlotEvent>().Subscribe((n) =>
	        {
		        if (SelectedChild != null)
		        {
			        m_eventAggregator.GetEvent<PlotActiveChanged>().Publish(new KeyValuePair<string, Plots>(Key, SelectedChild.PlotType));
		        }
	        }, ThreadOption.UIThread, true, (n) => n == Key);
        }
        #endregion
    }
}
