/*
 * Builds report images for the amplification, population distribution, allele determination and
 * melt plots, and sets up which plot types this plots area offers after a new multi-plate run
 * model arrives. Each report method maps a report page type to a plot type and reuses existing
 * report data where it can. Otherwise it renders temporary plot view models into offscreen views
 * hosted in a popup, so their data can be captured. PostUpdateForNewMultiPlateRunScreenSetModel is
 * the setup entry: it releases the old handlers and plots, picks the selected plate, and sets
 * single or multiple experiment mode. It then calls InitializePlotAvailability, which turns the
 * protocol type and the available analysis results into the enabled plots and the first selected
 * child. The experiment color helpers keep the per-experiment trace list lined up with the plates
 * and assign colors from a default palette.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Microsoft.Practices.Prism;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Analysis
{
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        #region Report Service
        /// <summary>
        /// Returns null when the amplification plot does not apply, and otherwise a list that may
        /// be empty. In multiple experiment mode, existing report data is returned as is. Otherwise
        /// temporary plot view models from GenerateNewPlots are rendered offscreen, and each one
        /// whose ResultDataKey is not yet in the result is captured and added.
        /// </summary>
        private List<PlotsReportData> GetAmpPlotImageData(PlotReportInfo plotReportInfo)
        {
            PageType reportPageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;


            // The page type picks the plot type; an unmapped page yields Plots.None, which
            // IsPlotApplicable then judges like any other key.
            var plotType = GetPlotType(reportPageType);
            if (!IsPlotApplicable(plotType))
            {
                // Null here, unlike the possibly empty list returned at the end, marks a plot type
                // that is not applicable.
                return null;
            }

            // PostUpdateForNewMultiPlateRunScreenSetModel sets ShowSelectedExperimentDataOnly to
            // the inverse of IsMultipleExperimentMode. So a non-empty existing list is returned
            // directly only in multiple experiment mode; otherwise its entries are kept and topped
            // up below.
            var result = GetExistingPlots(plotReportInfo);
            if (result != null && result.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return result;
            }

            // A null from GetExistingPlots becomes an empty list, so the duplicate check and Add
            // below need no null handling.
            if (result == null)
            {
                result = new List<PlotsReportData>();
            }
            // The true argument is the flag the report methods pass; each plot returned is cleaned
            // up at the end of its loop pass, whether or not it was captured.
            var tmpPlots = GenerateNewPlots(plotType, true);
            foreach (var plot in tmpPlots)
            {
                // Skips plots whose ResultDataKey is already in the result and plots whose
                // PlateIndex is not below the current plate count. Example: with PlateCount 2, a
                // plot with PlateIndex 2 is skipped.
                if (!result.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var newView = new AmpPlotView();
                    // The view model is marked offscreen before it becomes the view's DataContext.
                    plot.IsOffscreenPlot = true;
                    SetSizeAndDataContext(plot, newView);
                    // The view is never shown on screen, so the chart's template and load step are
                    // forced here before any data is read.
                    RefreshDataForSciChart(newView.chart);
                    Popup popup;
                    ContentControl popupContent;
                    // InitializePopup hosts the new view and hands back the popup and its content
                    // control, so DisposePopup can release exactly these after the capture.
                    InitializePopup(out popup, out popupContent, newView);

                    // Report data is read from the view only after sizing, binding and the chart
                    // refresh, so those steps must stay above this line.
                    result.Add(newView.GetPlotsReportData(resultsModule, reportPageType));
                    // The view and its popup are released on every pass, so at most one offscreen
                    // view exists at a time.
                    newView.CleanUp();
                    DisposePopup(popup, popupContent);
                }
                ((ICleanable)plot).CleanUp();
            }
            return result;
        }

        /// <summary>
        /// Same flow as GetAmpPlotImageData, but each captured plot is rendered in a
        /// PopulationDistributionView.
        /// </summary>
        private List<PlotsReportData> GetPopulationDistributionPlotImageData(PlotReportInfo plotReportInfo)
        {
            PageType reportPageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;
            var plotType = GetPlotType(reportPageType);
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            var result = GetExistingPlots(plotReportInfo);
            if (result != null && result.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return result;
            }

            if (result == null)
            {
                result = new List<PlotsReportData>();
            }
            var tmpPlots = GenerateNewPlots(plotType, true);
            foreach (var plot in tmpPlots)
            {
                if (!result.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var newView = new PopulationDistributionView();
                    plot.IsOffscreenPlot = true;
                    SetSizeAndDataContext(plot, newView);
                    RefreshDataForSciChart(newView.chart);
                    Popup popup;
                    ContentControl popupContent;
                    InitializePopup(out popup, out popupContent, newView);

                    result.Add(newView.GetPlotsReportData(resultsModule, reportPageType));
                    newView.CleanUp();
                    DisposePopup(popup, popupContent);
                }
                ((ICleanable)plot).CleanUp();
            }
            return result;
        }

        /// <summary>
        /// Same flow as GetAmpPlotImageData, with an AlleleDeterminationPlotView for each captured
        /// plot.
        /// </summary>
        private List<PlotsReportData> GetAllelePlotImageData(PlotReportInfo plotReportInfo)
        {
            PageType reportPageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;
            var plotType = GetPlotType(reportPageType);
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            var result = GetExistingPlots(plotReportInfo);
            if (result != null && result.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return result;
            }

            if (result == null)
            {
                result = new List<PlotsReportData>();
            }
            var tmpPlots = GenerateNewPlots(plotType, true);
            foreach (var plot in tmpPlots)
            {
                if (!result.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var newView = new AlleleDeterminationPlotView();
                    plot.IsOffscreenPlot = true;
                    SetSizeAndDataContext(plot, newView);
                    RefreshDataForSciChart(newView.chart);
                    Popup popup;
                    ContentControl popupContent;
                    InitializePopup(out popup, out popupContent, newView);

                    result.Add(newView.GetPlotsReportData(resultsModule, reportPageType));
                    newView.CleanUp();
                    DisposePopup(popup, popupContent);
                }
                ((ICleanable)plot).CleanUp();
            }
            return result;
        }

        /// <summary>
        /// Same flow as GetAmpPlotImageData with a MeltCurveView, plus a wait on the melt view
        /// model's graph worker before the chart is refreshed and captured.
        /// </summary>
        private List<PlotsReportData> GetMeltPlotImageData(PlotReportInfo plotReportInfo)
        {
            PageType reportPageType = plotReportInfo.PageType;
            ResultsModule resultsModule = plotReportInfo.ResultsModule;

            var plotType = GetPlotType(reportPageType);
            if (!IsPlotApplicable(plotType))
            {
                return null;
            }

            var result = GetExistingPlots(plotReportInfo);
            if (result != null && result.Count > 0 && !ShowSelectedExperimentDataOnly)
            {
                return result;
            }

            if (result == null)
            {
                result = new List<PlotsReportData>();
            }
            var tmpPlots = GenerateNewPlots(plotType, true);
            foreach (var plot in tmpPlots)
            {
                if (!result.Any(p => p.ResultDataKey == plot.ResultDataKey) && plot.PlateIndex < m_multiPlateRunScreenSetModel.PlateCount)
                {
                    var newView = new MeltCurveView();
                    plot.IsOffscreenPlot = true;
                    SetSizeAndDataContext(plot, newView);
                    newView.RefreshDependencyObject();
                    // Only a MeltCurveViewModel has a graph worker to wait on; any other plot type
                    // passes straight on. Waiting before RefreshDataForSciChart means the chart is
                    // refreshed after the worker has finished.
                    var vm = plot as MeltCurveViewModel;
                    if (vm != null) { vm.AwaitPopulateGraphWorker(); }
                    RefreshDataForSciChart(newView.chart);
                    Popup popup;
                    ContentControl popupContent;
                    InitializePopup(out popup, out popupContent, newView);
                    result.Add(newView.GetPlotsReportData(resultsModule, reportPageType));
                    newView.CleanUp();
                    DisposePopup(popup, popupContent);
                }
                ((ICleanable)plot).CleanUp();
            }
            return result;
        }
        #endregion

        #region private Methods

        /// <summary>
        /// A plot type counts as applicable when it is in the visible list or has any entry in the
        /// visibility-state map, whatever state that entry holds.
        /// </summary>
        private bool IsPlotApplicable(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots plotType)
        {
            return m_visiblePlotList.Contains(plotType) || m_plotsVisibileStates.ContainsKey(plotType);
        }

        /// <summary>
        /// Gives every offscreen report view the same fixed WIDTH by HEIGHT size and binds it to
        /// the plot view model.
        /// </summary>
        private static void SetSizeAndDataContext(PlotsControlViewModelBase plot,
            FrameworkElement newView)
        {
            newView.Width = WIDTH;
            newView.Height = HEIGHT;
            newView.DataContext = plot;
        }

        /// <summary>
        /// Forces an offscreen chart to build and load by setting immediate render priority,
        /// applying its control template, and then running its load logic. A chart outside the
        /// visual tree gets no Loaded event on its own.
        /// </summary>
        private void RefreshDataForSciChart(Abt.Controls.SciChart.SciChartSurface chart)
        {
            chart.RenderPriority = Abt.Controls.SciChart.RenderPriority.Immediate;
            chart.ApplyTemplate();
            chart.OnLoad();
        }

        /// <summary>
        /// Maps a report page type to the plot type that renders it. EndpointPlots maps to
        /// StandardCurve, and every page type not listed yields Plots.None.
        /// </summary>
        private Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots GetPlotType(PageType pageType)
        {
            switch (pageType)
            {
                case PageType.AmplificationPlots:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots;
                case PageType.MeltDifferentialPlots:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DifferencePlots;
                case PageType.PopulationDistribution:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.PopulationDistribution;
                case PageType.AllelePlots:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination;
                case PageType.MeltRawDerivativePlots:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DerivativeCurve;
                case PageType.EndpointPlots:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.StandardCurve;
                case PageType.RelativeQuantityPlots:
                    return Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.RelativeQuantity;
            }
            return
                Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.None;
        }

        /// <summary>
        /// Creates the on-screen child views for each plot type that has a visibility-state entry.
        /// The keys are copied first, so the loop works on a snapshot while CreateNewChild runs.
        /// The false flag is the opposite of the one the report methods pass to GenerateNewPlots.
        /// </summary>
        private void PopulateCharts()
        {
            List<Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots> plots=m_plotsVisibileStates.Keys.ToList();
            foreach(var plot in plots)
            {   
                var childViews = GenerateNewPlots(plot, false);
                for (int i = 0; i < childViews.Count; i++)
                {
                    CreateNewChild(childViews[i]);
                }
            }
        }

        /// <summary>
        /// Initialize plot availability
        /// </summary>
        private void InitializePlotAvailability(Agilent.AriaMx.Configuration.ProtocolType protocolType)
        {
            // Works in two stages. Protocol flags say which plot kinds suit the protocol, then the
            // analysis results present in the plate analysis decide which of those become entries
            // in selectionDataList.
            PlotsSelectionData selectionData;
            List<PlotsSelectionData> selectionDataList = new List<PlotsSelectionData>();

            // enums are set to true in below switch statement to denote the view which are applicable for a protocol type. 
            bool amp = true;
            // Defaults before the switch: amplification, relative quantity and melt curve are on,
            // and the rest are off. Protocol types not listed in the switch keep these defaults.
            bool stdCurve = false;
            bool relativeQuantity = true;
            bool thermalProfile = false;
            bool meltCurve = true;
            bool mutliDyeOriginalGenotypingRun = false;
            bool multiDyeQuickStart = false;

            switch (protocolType)
            {
                // The probe and dsDNA dye cases only restate the relative quantity default.
                case Configuration.ProtocolType.QPCRFluorescentProbe:
                case Configuration.ProtocolType.QPCRdsDNABindingDye:
                    relativeQuantity = true;
                    break;
                // The quick protocol also offers the population distribution plot.
                case Configuration.ProtocolType.QuantitativePCR_Quick:
                    mutliDyeOriginalGenotypingRun = true;
                    relativeQuantity = true;
                    break;
                case Configuration.ProtocolType.UserDefined:
                    // For a user-defined protocol, the difference plots are offered only in single
                    // experiment runs whose first plate has an HRM segment in its thermal profile.
                    if (m_multiPlateRunScreenSetModel != null && !IsMultipleExperimentsType && m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    {
                        thermalProfile = true;
                    }
                    else
                    {
                        thermalProfile = false;
                    }
                    break;
                case Configuration.ProtocolType.AlleleDiscrimination:
                case Configuration.ProtocolType.AlleleDiscriminationRealTime:
                case Configuration.ProtocolType.AlleleDiscriminationPlateRead:
                case Configuration.ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case Configuration.ProtocolType.Allele_Fluorescent_Probe:
                case Configuration.ProtocolType.AlleleDiscriminationAndQuantitation:
                case Configuration.ProtocolType.AlleleDiscriminationAndQuantitationFAM:
                    // Allele discrimination protocols drop relative quantity and add the allele
                    // determination plot.
                    relativeQuantity = false;
                    multiDyeQuickStart = true;
                    break;
                // HRM swaps the melt derivative curve for the allele determination plot; the
                // difference plots may still be turned on below from the thermal profile.
                case Configuration.ProtocolType.HRM:
                    meltCurve = false;
                    multiDyeQuickStart = true;
                    break;
                // Comparative quantitation replaces the melt curve with the standard curve plot.
                case ProtocolType.ComparativeQuantitation:
                    relativeQuantity = true;
                    meltCurve = false;
                    stdCurve = true;
                    break;
                // The calibration plate turns off amplification and relative quantity and always
                // asks for the difference plots.
                case Configuration.ProtocolType.HRMCalibrationPlate:
                    relativeQuantity = false;
                    amp = false;
                    thermalProfile = true;
                    break;
                default:
                    break;
            }

            // Whatever the current protocol, a run whose first plate was originally HRM and has an
            // HRM segment gets the difference plots.
            if (m_multiPlateRunScreenSetModel[0].OriginalProtocolType == Configuration.ProtocolType.HRM
                && m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
            {
                thermalProfile = true;
            }

            bool hasAmp = false;
            bool hasStdCurve = false;
            bool hasResultDataBin = false;
            // Without a plate analysis every has flag stays false, so no plot is offered and
            // selectionDataList ends up empty.
            bool hasAnalysisResult = m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null
                && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null;
            IDictionary<AnalysisResultType, IAnalysisResult> analysisResult = null;

            if (hasAnalysisResult)
            {
                analysisResult =
                   m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                // The result keys gate the plots. WellAnalysisResult gates amplification,
                // population distribution, allele determination and standard curve.
                // RelativeQuantityAnalysisResult gates relative quantity, and
                // StandardCurveAnalysisResult gates both melt plot kinds.
                hasAmp = analysisResult.ContainsKey(AnalysisResultType.WellAnalysisResult);
                hasResultDataBin = analysisResult.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult);
                hasStdCurve = analysisResult.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult);
            }

            // Entries are added in a fixed order: amplification, relative quantity, melt
            // derivative, melt difference, population distribution, allele determination, standard
            // curve. SetCurrentSelectedChild uses this order when it picks the first enabled plot.
            if (amp)//amplification requires hasAmp
            {
                if (hasAmp)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots

                    };
                    selectionDataList.Add(selectionData);
                }

            }

            if (relativeQuantity)
            {
                if (hasResultDataBin)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.RelativeQuantity
                    };
                    selectionDataList.Add(selectionData);
                }
            }

            if (meltCurve)
            {
                if (hasStdCurve)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DerivativeCurve
                    };
                    selectionDataList.Add(selectionData);
                }
            }

            if (thermalProfile)
            {
                if (hasStdCurve)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DifferencePlots
                    };
                    selectionDataList.Add(selectionData);
                }
            }

            if (mutliDyeOriginalGenotypingRun)
            {
                if (hasAmp)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.PopulationDistribution
                    };
                    selectionDataList.Add(selectionData);
                }
            }
            if (multiDyeQuickStart)
            {
                if (hasAmp)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination
                    };
                    selectionDataList.Add(selectionData);
                }
            }

            if (stdCurve)
            {
                if (hasAmp)
                {
                    selectionData = new PlotsSelectionData
                    {
                        IsEnabled = true,
                        SelectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.StandardCurve
                    };
                    selectionDataList.Add(selectionData);
                }
            }

            // set number of plate count
            PlateCount = CalculatePlateCount();
            // Example: an HRM run with an HRM segment, whose results hold WellAnalysisResult and
            // StandardCurveAnalysisResult but no relative quantity result, gets AmpPlots,
            // Melt_DifferencePlots and AlleleDetermination, so PlotTypeCount is 3.
            PlotTypeCount = selectionDataList.Count();

            // In multiple experiment mode the number of plot windows follows the plates rather
            // than the plot types.
            NoOfPlotExist = IsMultipleExperimentMode ? PlateCount : PlotTypeCount;

            // m_isInitializePlot is true only across the SetPlotsVisibility and
            // SetCurrentArrangeMode calls below.
            m_isInitializePlot = true;

            // With several experiments only one plot kind starts enabled: allele determination for
            // an allele discrimination protocol, and amplification otherwise. Every other
            // available plot is passed in with IsEnabled false. New objects are passed, so the
            // entries in selectionDataList keep IsEnabled true for SetCurrentSelectedChild.
            if (IsMultipleExperimentMode )
            {
               
                foreach (var item in selectionDataList)
                {
                    if (m_plateRunScreenSetModel != null && AlleleDeterminationPlotViewModel.IsAlleleDiscrimination(m_plateRunScreenSetModel.CurrentProtocolType))
                    {
                        if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination)
                        {
                            SetPlotsVisibility(new PlotsSelectionData()
                            {
                                IsEnabled = true,
                                SelectedPlots = item.SelectedPlots,

                            });
                        }
                        else
                        {
                            SetPlotsVisibility(new PlotsSelectionData()
                            {
                                IsEnabled = false,
                                SelectedPlots = item.SelectedPlots,

                            });
                        }
                    }
                    else
                    {
                        if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots)
                        {
                            SetPlotsVisibility(new PlotsSelectionData()
                            {
                                IsEnabled = true,
                                SelectedPlots = item.SelectedPlots,

                            });
                        }
                        else
                        {
                            SetPlotsVisibility(new PlotsSelectionData()
                            {
                                IsEnabled = false,
                                SelectedPlots = item.SelectedPlots,

                            });
                        }
                    }
                }
                
            }
            else
            {
                // In single experiment mode each available plot is applied as built above, all
                // enabled.
                foreach (var item in selectionDataList)
                {
                    SetPlotsVisibility(item);
                }
            }

            SetCurrentArrangeMode();
            m_isInitializePlot = false;

           //set current plot to select
            SetCurrentSelectedChild(selectionDataList);
        }

        /// <summary>
        /// Chooses m_selectedPlots and marks the matching child controls. For allele discrimination
        /// protocols an enabled allele determination entry wins. Otherwise, if nothing is selected
        /// yet, the first enabled entry of the listed kinds is taken in list order. A standard
        /// curve entry is never picked, and a selection already set before the call is kept.
        /// </summary>
        private void SetCurrentSelectedChild(List<PlotsSelectionData> selectionData)
        {
            if (m_plateRunScreenSetModel != null && AlleleDeterminationPlotViewModel.IsAlleleDiscrimination(m_plateRunScreenSetModel.CurrentProtocolType))
            {
                if (selectionData.Exists(p => p.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination && p.IsEnabled))
                {
                    m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination;
                } 
            }
            // Example: a list holding RelativeQuantity then Melt_DerivativeCurve, both enabled,
            // with nothing selected yet, selects RelativeQuantity.
            if (m_selectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.None)
            {
                foreach (var item in selectionData)
                {
                    if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots
                        && item.IsEnabled)
                    {
                        m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots;
                        break;
                    }
                    else if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.RelativeQuantity
                        && item.IsEnabled)
                    {
                        m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.RelativeQuantity;
                        break;
                    }
                    else if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DerivativeCurve
                        && item.IsEnabled)
                    {
                        m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DerivativeCurve;
                        break;
                    }
                    else if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DifferencePlots
                        && item.IsEnabled)
                    {
                        m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DifferencePlots;
                        break;
                    }
                    else if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.PopulationDistribution
                        && item.IsEnabled)
                    {
                        m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.PopulationDistribution;
                        break;
                    }
                    else if (item.SelectedPlots == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination
                        && item.IsEnabled)
                    {
                        m_selectedPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination;
                        break;
                    }
                }
            }

            // Every child is updated, so only children whose PlotType equals m_selectedPlots end
            // up selected; while Plots.None is still selected, none are.
            foreach (PlotsChildControlViewModel tChild in PlotCtrlList)
            {
                tChild.IsSelected = tChild.PlotType == m_selectedPlots;
                SetPlotControlViewModelSelected(tChild);
            }
        }
      

        /// <summary>
        /// Rebuilds the plots area for a newly assigned multi-plate run model. Old handlers, plots
        /// and state are released first, and the handlers are then subscribed again below.
        /// m_isPostUpdating stays true until the end of the method.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            UnsubscribeEventHandlers();
            DisposePlots();
            CleanUp();

            m_isPostUpdating = true;

            //update selected plate index
            if (!IsMultipleExperimentsType)
            {
                SelectedPlateIndex = 0;
            }
            else
            {
                // With no plate chosen yet, the last plate that is not filtered out is selected,
                // scanning from the highest index down. Example: with three plates and plate 2
                // filtered, plate 1 is selected. If every plate is filtered, the index stays -1.
                if (SelectedPlateIndex == -1 && m_multiPlateRunScreenSetModel.PlateCount > 0)
                {
                    for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                    {
                        if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                        {
                            SelectedPlateIndex = i;
                            break;
                        }
                    }
                }

                // A single plate is always the selected one, whatever the scan chose.
                if (m_multiPlateRunScreenSetModel.PlateCount == 1)
                {
                    SelectedPlateIndex = 0;
                }
            }

            if (m_multiPlateRunScreenSetModel != null)
            {
                OnDataChanged();
            }
            
            // Multiple experiment mode needs a multiple experiments run with more than one plate.
            // A multi-experiment run with one plate behaves as a single experiment, which also
            // makes the report methods top up existing data instead of returning it as is.
            IsMultipleExperimentMode = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;
            ShowSelectedExperimentDataOnly = !IsMultipleExperimentMode;

            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null
                    && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null) 
                {
                    // Filter changes here, and protocol property changes per plate below, are
                    // subscribed on every update, after UnsubscribeEventHandlers has run at the
                    // top of the method.
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
                }

                if (IsMultipleExperimentsType)
                {
                    foreach (SinglePlateRunScreenSetModel plateRunScreenSetModel in m_multiPlateRunScreenSetModel)
                    {
                        plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.
                            PropertyChanged += PlateProtocolModel_PropertyChanged;
                    }
                }
            }

            // Cleared before refilling so only entries for this model remain; both branches map
            // the same six plot types to AnalysisMode.Experiment.
            m_analysisModeList.Clear();
            if (IsMultipleExperimentsType)
            {//Multiple experiment run
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DerivativeCurve, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DifferencePlots, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.RelativeQuantity, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.PopulationDistribution, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination, AnalysisMode.Experiment);
            }
            else
            {
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DerivativeCurve, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.Melt_DifferencePlots, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.RelativeQuantity, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.PopulationDistribution, AnalysisMode.Experiment);
                m_analysisModeList.Add(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AlleleDetermination, AnalysisMode.Experiment);
            }


            // Plot availability is taken from the first plate's current protocol type and is
            // skipped when there are no plates.
            if (m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                InitializePlotAvailability(m_multiPlateRunScreenSetModel[0].CurrentProtocolType);
            }

            // update Plot Ctrl data model
            if (m_experimentService.RunningExperimentKey != Key && m_experimentService.IsOpeningExperiment)
            {
                // Stored plot window locations are restored only while opening an experiment other
                // than the one currently running.
                RetrievePlotWindowLocationData();
            }


            // Cleared last, after plot availability and window locations are in place.
            m_isPostUpdating = false;
            
        }

      

        /// <summary>
        /// Reloads the selected experiment's model and lines up the trace settings for plotType
        /// with its plates. Traces are matched to plates by position, and missing traces are then
        /// appended with the plate name and a color from GetUniqueTraceColor. The resulting list is
        /// published as MultiExperimentsTracesData.
        /// </summary>
        private void InitializeExperimentColors(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots plotType)
        {
            m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
            MultiExperimentsTracesSetting traceSetting = m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(plotType);
            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
            {
                for (int j = 0; j < traceSetting.TracesData.Count; j++)
                {
                    // Only i == j is compared, so each plate is checked against the trace at the
                    // same index. After a removal, i = -1 together with break restarts the outer
                    // loop at plate 0. Example: plates A, B with traces A, X, B removes X, then
                    // all match. Plates past the trace count are not checked.
                    if (i == j)
                    {
                        if (m_multiPlateRunScreenSetModel[i].Name != traceSetting.TracesData[j].ExperimentName)
                        {
                            traceSetting.TracesData.RemoveAt(j);
                            i = -1;
                            j = 0;
                            break;
                        }
                    }
                }
            }

            // Appends one trace for each plate beyond the current trace count. Example: three
            // plates and one trace add entries for plates 1 and 2.
            if (m_multiPlateRunScreenSetModel.PlateCount > traceSetting.TracesData.Count)
            {
                for (int i = traceSetting.TracesData.Count; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    traceSetting.TracesData.Add(new Model.Analysis.TracesData
                    {
                        ExperimentName = m_multiPlateRunScreenSetModel[i].Name,
                        DataSeriesColor = GetUniqueTraceColor(traceSetting.TracesData, i)
                    });

                }

            }
            MultiExperimentsTracesData = traceSetting.TracesData;
        }

        /// <summary>
        /// Returns the palette color at index unless a trace already uses it, and then the first
        /// palette color no trace uses. If every palette color is taken, the color at index is
        /// returned even though it repeats. Example: if the color at index 2 is in use and palette
        /// color 0 is free, palette color 0 is returned.
        /// </summary>
        private string GetUniqueTraceColor(List<Model.Analysis.TracesData> traceData, int index)
        {
            Color exprimentColor= m_defaultExperimentsColors[index];
            // Colors are compared by their string form, the same form stored in DataSeriesColor.
            var colorName = exprimentColor.ToString();

            bool existExpColor = false;

            foreach (var item in traceData)
            {
                if (item.DataSeriesColor == colorName)
                {
                    existExpColor = true;
                    break;
                }
            }

            if (existExpColor)
            {
                for (int i = 0; i < m_defaultExperimentsColors.Count; i++)
                {
                    string genColor = m_defaultExperimentsColors[i].ToString();
                    if (!traceData.Any(n=>n.DataSeriesColor == genColor))
                    {
                        return genColor;
                    }
                }
            }
            return colorName;
        }

        /// <summary>
        /// Resets all six plot visibility flags to hidden.
        /// </summary>
        private void InitializePlotsVisibility()
        {
            IsShowAmpPlots = false;
            IsShowMeltDerivativeCurve = false;
            IsShowMeltDifferentPlots = false;
            IsShowStandardCurve = false;
            IsShowRelativeQuantityPlots = false;
            IsShowAlleleDeterminationPlot = false;
        }


        #endregion

      
    }
}
