using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.Analysis
{
    #region PlotsAreaViewModel Class

    /// <summary>
    /// PlotsAreaViewModel class
    /// </summary>
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        #region Methods

        /// <summary>
        /// Updates the selected plot
        /// </summary>
        /// <param name="plotType">The plot type</param>
        private void UpdateSelectedPlot(Plots plotType)
        {
            // As it will be for single experiment type always except for multiple experiment type, we have to update selected type.
            if (PlotCtrlList.Any(m => m.PlotType == plotType))
            {
                // If several entries share this plot type, the last one in the list is the one
                // that gets selected.
                PlotsChildControlViewModel plotControlViewModel = PlotCtrlList.Last(m => m.PlotType == plotType);
                // Where is lazy and filters on IsSelected, so each entry is tested just before it
                // is cleared; the list itself is not changed, so the loop stays valid.
                IEnumerable<PlotsChildControlViewModel> plotControlViewModels = PlotCtrlList.Where(m => m.IsSelected);
                foreach (PlotsChildControlViewModel viewModel in plotControlViewModels)
                {
                    // Every selected plot of any type is cleared first, so at most one plot ends
                    // up selected after this method.
                    viewModel.IsSelected = false;
                    SetPlotControlViewModelSelected(viewModel);
                }
                // A hidden plot is never selected, so when the matching plot is not visible,
                // nothing is left selected.
                if (plotControlViewModel.IsVisible)
                {
                    plotControlViewModel.IsSelected = true;
                    // The content view model's IsSelected is kept in step with the wrapper's, so
                    // both read the same state.
                    SetPlotControlViewModelSelected(plotControlViewModel);
                }
            }

            // If IsMultipleExperimentMode then below code is required to show only selected experiment
            if (IsMultipleExperimentMode)
            {
                // This runs even when no plot of this type exists, and then every visible plot is
                // hidden.
                IEnumerable<PlotsChildControlViewModel> plotControlViewModels = PlotCtrlList.Where(m => m.IsVisible && m.PlotType != plotType);
                foreach (PlotsChildControlViewModel viewModel in plotControlViewModels)
                {
                    // Only IsVisible is cleared here; IsSelected on the hidden plots is left as it
                    // was.
                    viewModel.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Sets plot control view model IsSelected
        /// </summary>
        /// <param name="viewModel">The plot view model</param>
        private void SetPlotControlViewModelSelected(PlotsChildControlViewModel viewModel)
        {
            // Content that is not a PlotsControlViewModelBase has no IsSelected of its own, so it
            // is skipped.
            var plotControlViewModel = viewModel.Content as PlotsControlViewModelBase;
            if (plotControlViewModel != null)
            {
                plotControlViewModel.IsSelected = viewModel.IsSelected;
            }
        }

        /// <summary>
        /// Unsubscribes event handlers
        /// </summary>
        private void UnsubscribeEventHandlers()
        {
            if (m_multiPlateRunScreenSetModel != null)
            {
                // Unsubscribe event
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
                }

                // The screen set model is enumerated for its per-plate models, and each plate's
                // protocol handler is removed. This assumes every item has a PlateSetupScreenModel
                // and a PlateProtocol.
                foreach (SinglePlateRunScreenSetModel multiPlateRunScreenSetModel in m_multiPlateRunScreenSetModel)
                {
                    multiPlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolModel_PropertyChanged;
                }
            }

            if (ShowMessageBoxFunc != null)
            {
                // Clearing the delegate drops the reference this view model holds to the message
                // box callback.
                ShowMessageBoxFunc = null;
            }
        }
        #endregion

        #region Plots Export Related Methods

        /// <summary>
        /// Sends plots export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        private void SendPlotsExportData(PageType pageType)
        {
            // A page type not listed below leaves this null, so nothing is published for it.
            List<ExportData> exportDatas = null;
            switch (pageType)
            {
                case PageType.AmplificationPlots:
                    // Melt, standard curve, relative quantity, allele and population pages each
                    // have their own builder. Differential and raw derivative melt share one
                    // builder, which gets the page type passed in.
                    exportDatas = GetAmpPlotExportData(pageType);
                    break;
                case PageType.MeltDifferentialPlots:
                    exportDatas = GetMeltPlotExportData(pageType);
                    break;
                case PageType.MeltRawDerivativePlots:
                    exportDatas = GetMeltPlotExportData(pageType);
                    break;
                case PageType.EndpointPlots:
                    exportDatas = GetStandardPlotExportData(pageType);
                    break;
                case PageType.RelativeQuantityPlots:
                    exportDatas = GetRelativeQuantityPlotExportData(pageType);
                    break;
                case PageType.AllelePlots:
                    exportDatas = GetAllelePlotExportData(pageType);
                    break;
                case PageType.PopulationDistribution:
                    exportDatas = GetPopulationDistributionExportData(pageType);
                    break;
            }

            // Send export data
            if (EventAggregator != null && exportDatas != null)
            {
                foreach (ExportData exportData in exportDatas)
                {
                    // Each entry is published as its own event, paired with this area's Key, so
                    // subscribers receive one plot at a time.
                    m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Publish(new KeyValuePair<string, ExportData>(Key, exportData));
                }
            }
        }

        /// <summary>
        /// Gets allele plots export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetAllelePlotExportData(PageType pageType)
        {
            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);

            // A plot type that does not apply yields null, and the caller then publishes nothing.
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<ExportData> exportDatas = GetExistingPlotsExportData(pageType);
            // When on-screen plots already gave data and the full data set is shown, those plots
            // cover the export and no offscreen plots are built. With
            // ShowSelectedExperimentDataOnly set, the missing plots are built offscreen to fill
            // the gaps.
            if (exportDatas != null && exportDatas.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return exportDatas;
            }

            // GetExistingPlotsExportData returns null when no plot of this type is on screen, so
            // start with an empty list.
            if (exportDatas == null)
            {
                exportDatas = new List<ExportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!exportDatas.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    // The view is built only to host the data context. Its data is read through
                    // the view model's delegate and the view is cleaned up right away.
                    AlleleDeterminationPlotView alleleDeterminationPlotView = new AlleleDeterminationPlotView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, alleleDeterminationPlotView);

                    // If the plot has no export delegate, the offscreen view is still built and
                    // cleaned up, but no entry is added.
                    if (plot.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plot.GetPlotsExportData(pageType));
                    }

                    alleleDeterminationPlotView.CleanUp();
                }

                // Every generated plot is cleaned up, even one skipped because its key was already
                // present or its PlateIndex was past the plate count.
                plot.CleanUp();
            }

            return exportDatas;
        }

        /// <summary>
        /// Gets relative quantity plots export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetRelativeQuantityPlotExportData(PageType pageType)
        {
            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);
            
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<ExportData> exportDatas = GetExistingPlotsExportData(pageType);
            // The same short-cut as the other builders: on-screen data is reused unless only the
            // selected experiment's data is shown.
            if (exportDatas != null && exportDatas.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return exportDatas;
            }

            if (exportDatas == null)
            {
                exportDatas = new List<ExportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                //if there is no plot then create offscreen plot
                if (!exportDatas.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var relativeQuantityPlotView = new RelativeQuantityPlotView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, relativeQuantityPlotView);

                    // The view is refreshed before its data is read, so the export reflects the
                    // newly bound context.
                    relativeQuantityPlotView.Refresh(true);

                    if (plot.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plot.GetPlotsExportData(pageType));
                    }

                    relativeQuantityPlotView.CleanUp();
                }

                plot.CleanUp();
            }

            return exportDatas;
        }

        /// <summary>
        /// Gets standard plots export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetStandardPlotExportData(PageType pageType)
        {
            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);

            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<ExportData> exportDatas = GetExistingPlotsExportData(pageType);
            if (exportDatas != null && exportDatas.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return exportDatas;
            }

            if (exportDatas == null)
            {
                exportDatas = new List<ExportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!exportDatas.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var standardCurveView = new StandardCurveView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, standardCurveView);

                    if (plot.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plot.GetPlotsExportData(pageType));
                    }

                    standardCurveView.CleanUp();
                }

                plot.CleanUp();
            }

            return exportDatas;
        }

        /// <summary>
        /// Gets melts plots export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetMeltPlotExportData(PageType pageType)
        {
            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);

            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<ExportData> exportDatas = GetExistingPlotsExportData(pageType);
            if (exportDatas != null && exportDatas.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return exportDatas;
            }

            if (exportDatas == null)
            {
                exportDatas = new List<ExportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!exportDatas.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var meltCurveView = new MeltCurveView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, meltCurveView);

                    // Refresh Dependency Object
                    meltCurveView.RefreshDependencyObject();

                    // Await populate graph worker
                    var meltCurveViewModel = plot as MeltCurveViewModel;
                    if (meltCurveViewModel != null)
                    {
                        // The melt graph is filled by a background worker. Waiting for it keeps
                        // the export from reading a partly filled graph.
                        meltCurveViewModel.AwaitPopulateGraphWorker();
                    }

                    if (plot.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plot.GetPlotsExportData(pageType));
                    }

                    // The view is cleaned up only after the data has been read from the plot.
                    meltCurveView.CleanUp();
                }

                plot.CleanUp();
            }

            return exportDatas;
        }

        /// <summary>
        /// Gets population distribution export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetPopulationDistributionExportData(PageType pageType)
        {
            Plots plotType = GetPlotType(pageType);
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<ExportData> exportDatas = GetExistingPlotsExportData(pageType);

            // If not modified and also already generated then don't proceed show as it is
            if (exportDatas != null && exportDatas.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return exportDatas;
            }

            if (exportDatas == null)
            {
                exportDatas = new List<ExportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!exportDatas.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    PopulationDistributionView populationPlotView = new PopulationDistributionView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, populationPlotView);

                    if (plot.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plot.GetPlotsExportData(pageType));
                    }

                    populationPlotView.CleanUp();
                }

                plot.CleanUp();
            }

            return exportDatas;
        }

        /// <summary>
        /// This method is responsible for getting plot images data
        /// </summary>
        /// <param name="plotReportInfo">The plot report info</param>
        private void GetPlotImageData(PlotReportInfo plotReportInfo)
        {
            // Get Plots Report Data
            List<PlotsReportData> plotsReportDatas = null;
            switch (plotReportInfo.PageType)
            {
                case PageType.AmplificationPlots:
                    plotsReportDatas = GetAmpPlotImageData(plotReportInfo);
                    break;
                case PageType.MeltDifferentialPlots:
                    plotsReportDatas = GetMeltPlotImageData(plotReportInfo);
                    break;
                case PageType.MeltRawDerivativePlots:
                    plotsReportDatas = GetMeltPlotImageData(plotReportInfo);
                    break;
                case PageType.EndpointPlots:
                    plotsReportDatas = GetStandardPlotImageData(plotReportInfo);
                    break;
                case PageType.RelativeQuantityPlots:
                    plotsReportDatas = GetRelativeQuantityPlotImageData(plotReportInfo);
                    break;
                case PageType.AllelePlots:
                    plotsReportDatas = GetAllelePlotImageData(plotReportInfo);
                    break;
                case PageType.PopulationDistribution:
                    plotsReportDatas = GetPopulationDistributionPlotImageData(plotReportInfo);
                    break;
            }

            // Send available data to Report module
            if (EventAggregator != null && plotsReportDatas != null)
            {
                // All entries for the page go out in a single event, tagged with the page type and
                // results module so the receiver can tell export requests from report requests.
                EventAggregator.GetEvent<ReportPlotDataAvailableEvent>().Publish(new AvailablePlotsData { Key = Key, PageType = plotReportInfo.PageType, ResultsModule = plotReportInfo.ResultsModule, PlotsReportDataList = plotsReportDatas });
            }
        }

        /// <summary>
        /// Gets existing plots
        /// </summary>
        /// <param name="plotReportInfo">The plot report info</param>
        /// <returns>A list of plots report data</returns>
        private List<PlotsReportData> GetExistingPlots(PlotReportInfo plotReportInfo)
        {
            PageType pageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;

            // First Get Plot Type 
            Plots plotType = GetPlotType(pageType);

            // Get Existing Plots
            List<PlotsReportData> plotsReportData = null;
            // ToList never returns null, so only the Count test matters here.
            List<PlotsChildControlViewModel> existingPlotCtrlList = PlotCtrlList.Where(plot => plot.PlotType == plotType).ToList();
            if (existingPlotCtrlList != null && (existingPlotCtrlList.Count > 0))
            {
                foreach (PlotsChildControlViewModel ctrlVm in existingPlotCtrlList)
                {
                    PlotsControlViewModelBase plotCtrlVm = ctrlVm.Content as PlotsControlViewModelBase;
                    // A plot without a report delegate adds nothing, not even a key-only entry. If
                    // no plot has a delegate, the method returns null.
                    if (plotCtrlVm.GetPlotsReportData != null)
                    {
                        if (plotsReportData == null)
                        {
                            plotsReportData = new List<PlotsReportData>();
                        }

                        // If IsModified Or IsFirstTime then only push data so that remaining remain as it is in report module.
                        bool isModified = resultsModule == ResultsModule.Export ? plotCtrlVm.IsModified_Export : plotCtrlVm.IsModified_Report;
                        if (isModified || plotReportInfo.IsFirstTime)
                        {
                            plotsReportData.Add(plotCtrlVm.GetPlotsReportData(resultsModule, pageType));
                            if (resultsModule == ResultsModule.Export)
                            {
                                // The flag is cleared once the data has been pushed, so later
                                // calls send a key-only entry until the plot changes again.
                                plotCtrlVm.IsModified_Export = false;
                            }
                            else
                            {
                                plotCtrlVm.IsModified_Report = false;
                            }
                        }
                        else
                        {
                            // Push an item holding only the key so that the previous data of this plot is kept.
                            plotsReportData.Add(new PlotsReportData { ResultDataKey = plotCtrlVm.ResultDataKey });
                        }
                    }
                }
            }

            return plotsReportData;
        }

        /// <summary>
        /// Gets existing plot export datas
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetExistingPlotsExportData(PageType pageType)
        {
            // First Get Plot Type 
            Plots plotType = GetPlotType(pageType);

            // Get Existing Plots
            List<ExportData> exportDatas = null;
            List<PlotsChildControlViewModel> existingPlotCtrlList = PlotCtrlList.Where(plot => plot.PlotType == plotType).ToList();
            if (existingPlotCtrlList != null && existingPlotCtrlList.Count > 0)
            {
                foreach (PlotsChildControlViewModel ctrlVm in existingPlotCtrlList)
                {
                    var plotCtrlVm = ctrlVm.Content as PlotsControlViewModelBase;
                    // The list is created as soon as one plot of the type exists, even if it has
                    // no export delegate. The caller can then get an empty list instead of null,
                    // and it falls through to building offscreen plots.
                    if (exportDatas == null)
                    {
                        exportDatas = new List<ExportData>();
                    }

                    if (plotCtrlVm.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plotCtrlVm.GetPlotsExportData(pageType));
                    }
                }
            }

            return exportDatas;
        }

        /// <summary>
        /// Gets standard plot image data
        /// for Report Module
        /// </summary>
        /// <param name="plotReportInfo">The plot report info</param>
        /// <returns>A list of plots report data</returns>
        private List<PlotsReportData> GetStandardPlotImageData(PlotReportInfo plotReportInfo)
        {
            PageType pageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;

            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);
            
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<PlotsReportData> plotsReportData = GetExistingPlots(plotReportInfo);
            // Entries that hold only a key still count toward this check, so unchanged plots do
            // not set off an offscreen rebuild.
            if (plotsReportData != null && plotsReportData.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return plotsReportData;
            }

            if (plotsReportData == null)
            {
                plotsReportData = new List<PlotsReportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!plotsReportData.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var standardCurveView = new StandardCurveView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, standardCurveView);

                    // Initial Popup
                    Popup popUp;
                    ContentControl contentControl;
                    // The view is placed in a popup so it is laid out and rendered before its
                    // image is taken. A view that never enters the visual tree would have nothing
                    // to capture.
                    InitializePopup(out popUp, out contentControl, standardCurveView);

                    // For reports the data comes from the view, not the view model, because the
                    // view owns the rendered image.
                    plotsReportData.Add(standardCurveView.GetPlotsReportData(resultsModule, pageType));

                    standardCurveView.CleanUp();

                    // The popup is disposed after the view's cleanup, so the view is still hosted
                    // while it releases its resources.
                    DisposePopup(popUp, contentControl);
                }

                plot.CleanUp();
            }

            return plotsReportData;
        }

        /// <summary>
        /// Gets relative quantity plot image data
        ///  for Report Module
        /// </summary>
        /// <param name="plotReportInfo">The plot report info</param>
        /// <returns>A list of plots report data</returns>
        private List<PlotsReportData> GetRelativeQuantityPlotImageData(PlotReportInfo plotReportInfo)
        {
            PageType pageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;

            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);

            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<PlotsReportData> plotsReportData = GetExistingPlots(plotReportInfo);
            if (plotsReportData != null && plotsReportData.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return plotsReportData;
            }

            // If it is not Multiple Experiment Types, then if plot is present previously no need to show again.
            if (!IsMultipleExperimentsType && plotsReportData != null && plotsReportData.Count > 0)
            {
                return plotsReportData;
            }

            if (plotsReportData == null)
            {
                plotsReportData = new List<PlotsReportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!plotsReportData.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var relativeQuantityPlotView = new RelativeQuantityPlotView();

                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, relativeQuantityPlotView);

                    // Initial Popup
                    Popup popUp;
                    ContentControl contentControl;
                    InitializePopup(out popUp, out contentControl, relativeQuantityPlotView);

                    plotsReportData.Add(relativeQuantityPlotView.GetPlotsReportData(resultsModule, pageType));

                    relativeQuantityPlotView.CleanUp();

                    DisposePopup(popUp, contentControl);
                }

                plot.CleanUp();
            }

            return plotsReportData;
        }

        /// <summary>
        /// This is responsible for getting AMP plot export data
        /// </summary>
        /// <param name="pageType">The page type</param>
        /// <returns>A list of export data</returns>
        private List<ExportData> GetAmpPlotExportData(PageType pageType)
        {
            // First Get Plot Type & check Applicable or not
            Plots plotType = GetPlotType(pageType);
            
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            // Get Existing Plots
            List<ExportData> exportDatas = GetExistingPlotsExportData(pageType);
            // Existing amplification plots are reused unless only the selected experiment's data
            // is shown.
            if (exportDatas != null && exportDatas.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return exportDatas;
            }

            if (exportDatas == null)
            {
                exportDatas = new List<ExportData>();
            }

            // Create New Plots if exist
            List<PlotsControlViewModelBase> plots = GenerateNewPlots(plotType, true);

            // Offscreen Plots
            foreach (PlotsControlViewModelBase plot in plots)
            {
                // If there is no plot then create offscreen plot
                if (!exportDatas.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var ampPlotView = new AmpPlotView();
                    
                    // Mark it as offscreen plot
                    plot.IsOffscreenPlot = true;

                    // Initial setup
                    SetSizeAndDataContext(plot, ampPlotView);

                    // Refresh Data For SciChart
                    RefreshDataForSciChart(ampPlotView.chart);

                    if (plot.GetPlotsExportData != null)
                    {
                        exportDatas.Add(plot.GetPlotsExportData(pageType));
                    }

                    // cleanup
                    ampPlotView.CleanUp();
                }

                plot.CleanUp();
            }

            return exportDatas;
        }
        #endregion
    }

    #endregion
}
