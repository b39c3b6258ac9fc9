/*
 * Handles three jobs for the plots area: removing its event-aggregator subscriptions, wrapping
 * plot view models in child view models, and deciding which child plots are shown. A plot
 * selection arrives in SetPlotsVisibility. In multiple-experiment mode it first records the choice
 * in m_plotsVisibileStates. It then either generates new plots and wraps each through
 * CreateNewChild and GetPlotControlViewModel, or flips IsVisible on children already in
 * PlotCtrlList. CreateNewChild reads the recorded state, so the record must be written before a
 * child is created. SetPlotVisibility shows or hides children by count, and IsDyeFiltered tests a
 * target against every plate's dye filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Infrastructure.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// End-user interaction logic of PlotsArea.
    /// </summary>
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        /// <summary>
        /// Runs the base teardown first, then removes each subscription whose token is held. Each
        /// token is set to null after its removal, so a second call skips subscriptions that are
        /// already gone. If m_eventAggregator is null, only the base teardown runs and every token
        /// keeps its value.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
    
            if (m_eventAggregator != null)
            {
                // --[ event unsubscriptions ]--  
                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_exportDataEventToken != null)
                {
                    m_eventAggregator.GetEvent<Module.Reports.Events.ExportDataEvent>().Unsubscribe(m_exportDataEventToken);
                    m_exportDataEventToken = null;
                }

                if (m_getPlotImageEventToken != null)
                {
                    m_eventAggregator.GetEvent<GetPlotsReportDataEvent>().Unsubscribe(m_getPlotImageEventToken);
                    m_getPlotImageEventToken = null;
                }

                if (m_resetGraphToken != null)
                {
                    m_eventAggregator.GetEvent<ResetGraphEvent>().Unsubscribe(m_resetGraphToken);
                    m_resetGraphToken = null;
                }

                if (m_plotsSelectionChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlotsSelectionChangedEvent>().Unsubscribe(m_plotsSelectionChangedToken);
                    m_plotsSelectionChangedToken = null;
                }

                if (m_reportImageAmountToken != null)
                {
                    m_eventAggregator.GetEvent<ReportImageAmountEvent>().Unsubscribe(m_reportImageAmountToken);
                    m_reportImageAmountToken = null;
                }

                if (m_returnPlotImageToken != null)
                {
                    m_eventAggregator.GetEvent<ReturnPlotImageEvent>().Unsubscribe(m_returnPlotImageToken);
                    m_returnPlotImageToken = null;
                }

                if (m_updateProgressBarToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Unsubscribe(m_updateProgressBarToken);
                    m_updateProgressBarToken = null;
                }

                if (m_modifyGraphTitleToken != null)
                {
                    m_eventAggregator.GetEvent<ModifyGraphTitleEvent>().Unsubscribe(m_modifyGraphTitleToken);
                    m_modifyGraphTitleToken = null;
                }

                if (m_getActivePlotEventToken != null)
                {
                    m_eventAggregator.GetEvent<GetCurrentActivePlotEvent>().Unsubscribe(m_getActivePlotEventToken);
                    m_getActivePlotEventToken = null;
                }

                if (m_plotArrangeModeToken != null)
                {
                    m_eventAggregator.GetEvent<PlotArrangeModeChangeEvent>().Unsubscribe(m_plotArrangeModeToken);
                    m_plotArrangeModeToken = null;
                }

                if (m_totalNumberOfPlotToken != null)
                {
                    m_eventAggregator.GetEvent<TotalNumberOfPlot>().Unsubscribe(m_totalNumberOfPlotToken);
                    m_totalNumberOfPlotToken = null;
                }

                if (m_plotWindowLocationDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlotWindowLocationDataChangedEvent>().Unsubscribe(m_plotWindowLocationDataChangedToken);
                    m_plotWindowLocationDataChangedToken = null;
                }

                if (m_plotsErrorMessageDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Unsubscribe(m_plotsErrorMessageDataChangedToken);
                    m_plotsErrorMessageDataChangedToken = null;
                }

                if(m_updateConvertedExperimentToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                    m_updateConvertedExperimentToken = null;
                }

                if (m_analysisModeChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Unsubscribe(m_analysisModeChangedEventToken);
                    m_analysisModeChangedEventToken = null;
                }

                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }

                if (m_plateIndexChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(m_plateIndexChangedEventToken);
                    m_plateIndexChangedEventToken = null;
                }

                if (m_resetZoomToken != null)
                {
                    m_eventAggregator.GetEvent<ResetZoomChangedEvent>().Unsubscribe(m_resetZoomToken);
                    m_resetZoomToken = null;
                }
                if (m_resetThresholdControlSettingsEventToken != null)
                {
                    m_eventAggregator.GetEvent<ResetThresholdControlSettingsEvent>().Unsubscribe(m_resetThresholdControlSettingsEventToken);
                    m_resetThresholdControlSettingsEventToken = null;
                }
            }
        }

        /// <summary>
        /// After an experiment is converted, the refresh is done by the same post-update routine
        /// used for a new multi-plate run screen set model.
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }


        /// <summary>
        /// Wraps one plot view model, registers the wrapper in PlotCtrlList and its type in
        /// VisiblePlotList, hooks both PropertyChanged events, and announces the new child's
        /// location data.
        /// </summary>
        private void CreateNewChild(PlotsControlViewModelBase plotViewModel)
        {
            PlotsChildControlViewModel child = GetPlotControlViewModel(plotViewModel);
            this.PlotCtrlList.Add(child);
            VisiblePlotList.Add(child.PlotType);
            if (this.IsMultipleExperimentMode)
            {
                // Only multiple-experiment mode moves the selection to the newest child; otherwise
                // the current selection is left as it is.
                this.SelectedChild = child;
            }
            child.PropertyChanged += Child_PropertyChanged;
            plotViewModel.PropertyChanged += PlotViewModel_PropertyChanged;
            // In multiple-experiment mode the child starts with the state recorded for its plot
            // type. When called from SetPlotsVisibility, that entry has already been added or
            // updated for the selected type. Outside that mode, a new child always starts visible.
            child.IsVisible = this.IsMultipleExperimentMode ? m_plotsVisibileStates[plotViewModel.PlotType] : true;
            PlotWindowLocationData data = new PlotWindowLocationData();
            data.ArrangeMode = this.CurrentArrangeMode;
            data.child = child;
            if (m_eventAggregator != null && this.PlotCtrlList != null && this.PlotCtrlList.Count > 0)
            {
                // The payload is keyed by base.Key and carries the current arrange mode, so
                // receivers can place the new child for this parent.
                m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Publish(new KeyValuePair<string, PlotWindowLocationData>(base.Key, data));
            }
        }

        /// <summary>
        /// The window controls are shown only outside multiple-experiment mode. AnalysisMode is
        /// copied only from a MultiExperimentsPlotsControlViewModel; any other plot type gets 0.
        /// The child keeps this view model as its parent and the plot view model as its content.
        /// </summary>
        private PlotsChildControlViewModel GetPlotControlViewModel(PlotsControlViewModelBase plotViewModel)
        {
            return new PlotsChildControlViewModel
            {
                IsWindowControlsVisible = !IsMultipleExperimentMode,
                PlotType = plotViewModel.PlotType,
                AnalysisMode =
                    !(plotViewModel is MultiExperimentsPlotsControlViewModel multiExperimentsPlotViewModel)
                        ? 0
                        : multiExperimentsPlotViewModel.AnalysisMode,
                PlotsParentControlVM = this,
                Content = plotViewModel,
                PlateIndex = plotViewModel.PlateIndex,
                TargetName = plotViewModel.TargetName,
                Title = plotViewModel.Title
            };
        }
           
        /// <summary>
        /// The sign of the argument picks the direction. A positive n shows up to n hidden
        /// children, scanning from the front; for example, 2 with [visible, hidden, hidden, hidden]
        /// shows the second and third. A negative n hides visible, unselected children from the
        /// back until the counter reaches n. Zero takes the backward branch and returns before
        /// changing anything.
        /// </summary>
        private void SetPlotVisibility(int NumberOfDifferentOfPlotVisibility)
        {
            int visiblePlotCount = 0;
            // forward visibility on plots to NumberOfDifferentOfPlotVisibility
            if (NumberOfDifferentOfPlotVisibility > 0)
            {
                foreach (PlotsChildControlViewModel child in this.PlotCtrlList)
                {
                    if (visiblePlotCount == NumberOfDifferentOfPlotVisibility)
                    {
                        break;
                    }

                    // Children that are already visible are passed over and not counted, so only
                    // newly shown plots use up the quota.
                    if (child.IsVisible == false)
                    {
                        child.IsVisible = true;
                        visiblePlotCount++;
                    }
                }
            }
            // backward visibility on plots until to NumberOfDifferentOfPlotVisibility
            else
            {
                for (int i = this.PlotCtrlList.Count - 1; i >= 0; i--)
                {
                    if (visiblePlotCount == NumberOfDifferentOfPlotVisibility)
                    {
                        return;
                    }

                    // Selected children are never hidden. For example, -2 with [A visible, B
                    // visible and selected, C visible] hides C, skips B and hides A. If too few
                    // children qualify, the loop ends with fewer hidden than asked.
                    if (PlotCtrlList[i].IsVisible && !PlotCtrlList[i].IsSelected)
                    {
                        PlotCtrlList[i].IsVisible = false;
                        visiblePlotCount--;
                    }
                }
            }

        }
        
        /// <summary>
        /// Applies one plot-type toggle. Enabling a type shows its existing children or creates
        /// them. Disabling a type hides its children but keeps them in PlotCtrlList, so enabling it
        /// again reuses them.
        /// </summary>
        private void SetPlotsVisibility(PlotsSelectionData data)
        {
            // update plots' visibility states
            if (this.IsMultipleExperimentMode)
            {
                // Adds or overwrites the stored state, so repeated toggles of the same type keep a
                // single entry.
                if (!m_plotsVisibileStates.ContainsKey(data.SelectedPlots))
                {
                    m_plotsVisibileStates.Add(data.SelectedPlots, data.IsEnabled);
                }
                else
                {
                    m_plotsVisibileStates[data.SelectedPlots] = data.IsEnabled;
                }

                // In multiple-experiment mode, enabling a type makes it exclusive. Every other
                // recorded state becomes false, and visible children of other types are hidden.
                if (data.IsEnabled)
                {
                    // Only the values of existing keys change, so the key count and the order
                    // walked by ElementAt stay fixed during the loop.
                    for (int index = 0; index < this.m_plotsVisibileStates.Count; index++)
                    {
                        Plots plt = this.m_plotsVisibileStates.Keys.ElementAt(index);
                        if (plt != data.SelectedPlots)
                        {
                            m_plotsVisibileStates[plt] = false;
                        }
                    }

                    // ToList takes a snapshot before the visibility changes, so setting IsVisible
                    // cannot change the sequence while it is being walked.
                    this.PlotCtrlList
                        .Where(n => n.IsVisible && n.PlotType != data.SelectedPlots)
                        .ToList()
                        .ForEach(c => { c.IsVisible = false; });
                }
            }

            if (data.IsEnabled)
            {
                // Plots are generated only when no child of this type exists yet. Each generated
                // plot is wrapped as a separate child.
                if (!this.PlotCtrlList.Any(p => p.PlotType == data.SelectedPlots))
                {
                    List<PlotsControlViewModelBase> plots = this.GenerateNewPlots(data.SelectedPlots, false);
                    for (int count = 0; count < plots.Count; count++)
                    {
                        CreateNewChild(plots[count]);
                    }
                }
                else
                {
                    this.PlotCtrlList
                        .Where(p => p.PlotType == data.SelectedPlots)
                        .ToList()
                        .ForEach(c => { c.IsVisible = true; });
                }

                // While m_isPostUpdating is set, the model's SelectedPlotType is left untouched.
                // It is written only for selections made outside that state.
                if (!m_isPostUpdating)
                {
                    this.m_multiPlateRunScreenSetModel.AnalysisModel.SelectedPlotType = data.SelectedPlots;
                }
            }
            else
            {
                // hide specific plot if it is no longer selected
                this.PlotCtrlList
                    .Where(p => p.PlotType == data.SelectedPlots)
                    .ToList()
                    .ForEach(c => { c.IsVisible = false; });
            }
        }

        /// <summary>
        /// Returns true only when the target appears in the dye filter of every plate from 0 to
        /// PlateCount - 1. It returns false at the first plate that lacks it. For example, with two
        /// plates where only plate 0 lists the target, the check fails at plate 1. With PlateCount
        /// 0 the loop never runs and the result is true.
        /// </summary>
        private bool IsDyeFiltered(string target)
        {
            for (int plateIndex = 0;
                plateIndex < this.m_multiPlateRunScreenSetModel.PlateCount;
                plateIndex++)
            {
                if (
                    !this.m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(target))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
