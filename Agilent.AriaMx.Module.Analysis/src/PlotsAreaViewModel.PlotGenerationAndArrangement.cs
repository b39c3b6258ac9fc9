/*
 * Builds the view models for one plot type and lays out the plot area's child windows.
 * GenerateNewPlots picks the analysis mode and, outside report generation, cleans up, detaches and
 * removes the existing children of that type from PlotCtrlList. It then returns new view models:
 * one per shown plate, one consolidated plot, or one per unfiltered target, and updates PlateCount
 * and NoOfPlotExist. For layout, SetCurrentArrangeMode picks an arrangement mode that fits the
 * visible child count, and SetChildPosition splits the visible children into pages using
 * NoOfPlotPerPage, which CountNoOfPlotPerPage sets, and gives each one a position from
 * ArrangeModePosition. CheckChildHeight and CheckChildWidth clamp children back inside the area's
 * Height and Width.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.ViewModel;
using C1.WPF.C1Chart;
using NotificationObject = Microsoft.Practices.Prism.ViewModel.NotificationObject;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Util;

#endregion

namespace Agilent.AriaMx.Module.Analysis
{
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        #region Public Methods

        /// <summary>
        /// Returns new plot view models for plotType; it never adds them to PlotCtrlList itself, it
        /// only removes the old ones of the same type. m_mode is stored in a field, so the
        /// NoOfPlotExist calculation at the end and later callers see the mode chosen for this plot
        /// type. generateReportCall keeps the on-screen children in place and ignores
        /// ShowSelectedExperimentDataOnly, so a report gets every unfiltered plate.
        /// </summary>
        private List<PlotsControlViewModelBase> GenerateNewPlots(Plots plotType
            , bool generateReportCall)
        {
            List<PlotsControlViewModelBase> plotList = new List<PlotsControlViewModelBase>();

            if (IsMultipleExperimentsType)
            {
                // In multiple-experiment mode each plot type has its own mode, looked up in
                // m_analysisModeList; in every other case the plots are built per experiment.
                m_mode = IsMultipleExperimentMode ? m_analysisModeList[plotType] : AnalysisMode.Experiment;
            }
            else
            {
                m_mode = AnalysisMode.Experiment;
            }

            // A report call builds extra plots alongside the ones on screen, so the existing
            // children of this type are removed only for a normal screen refresh.
            if (!generateReportCall)
            {
                // ToArray takes a snapshot first, so removing items below does not change the
                // sequence being enumerated.
                var plotsToBeRemove = PlotCtrlList.Where(plot => plot.PlotType == plotType).ToArray();

                foreach (var plot in plotsToBeRemove)
                {
                    // The content is cleaned up, and both property-changed handlers are taken off
                    // before removal, so a removed plot no longer calls back into this view model.
                    var prevCleanableChild = plot.Content as ICleanable;
                    if (prevCleanableChild != null)
                    {
                        prevCleanableChild.CleanUp();
                    }
                    plot.PropertyChanged -= Child_PropertyChanged;

                    var prevChild = plot.Content as PlotsControlViewModelBase;
                    if (prevChild != null)
                    {
                        prevChild.PropertyChanged -= PlotViewModel_PropertyChanged;
                    }

                    PlotCtrlList.Remove(plot);
                }
            }

            // Every case below follows the same three-way pattern on m_mode. Experiment builds one
            // plot per plate, Consolidated builds a single plot with no plate or target, and
            // Target builds one plot per unfiltered target. If the mode is none of these, nothing
            // is added for that type.
            switch (plotType)
            {
                case Plots.AmpPlots:
                {
                    if (m_mode == AnalysisMode.Experiment)
                    {
                            // A plate gets a plot only if it is not filtered and, when
                            // ShowSelectedExperimentDataOnly is on, only if it is the selected
                            // plate or this is a report call. Example: with 3 plates, plate 1
                            // filtered, SelectedPlateIndex 2 and the option on, only plate 2 gets
                            // a plot, and its title shows "3." because the number is 1-based.
                            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                            {
                                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                                {
                                    if (!ShowSelectedExperimentDataOnly || SelectedPlateIndex == plateIndex || generateReportCall)
                                    {
                                        var plotCtrlVM = new AmpPlotViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                        {
                                            PlotType = plotType
                                            , PlateIndex = plateIndex
                                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                                            , ShowMEAOptions = IsMultipleExperimentsType,
                                            AnalysisMode = m_mode
                                            , Title = String.Format("{0} ({1}. {2})"
                                            , LocalizationManager.AmplificationPlots
                                            , plateIndex + 1
                                            , m_multiPlateRunScreenSetModel[plateIndex].Name)
                                    };
                                        plotList.Add(plotCtrlVM);
                                    }
                                }
                            }
                    }
                    else if (m_mode == AnalysisMode.Consolidated)
                    {
                        // The consolidated plot sets neither PlateIndex nor TargetName, so it is
                        // built without reference to any single plate or target.
                        var plotCtrlVM = new AmpPlotViewModel(Key
                            , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                        {
                            PlotType = plotType
                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                            , ShowMEAOptions = IsMultipleExperimentsType,
                            AnalysisMode = m_mode
                            , Title = String.Format("{0} {1}"
                                , LocalizationManager.Consolidated
                                ,LocalizationManager.AmplificationPlots)
                        };
                        plotList.Add(plotCtrlVM);
                    }
                    else if (m_mode == AnalysisMode.Target)
                    {
                            // GetUniqueTargets supplies the names, which are then checked with
                            // IsDyeFiltered, so each unfiltered target gets its own plot whose
                            // title ends with that name.
                            var uniqueDyeList = m_multiPlateRunScreenSetModel.GetUniqueTargets();
                            foreach (var dyeName in uniqueDyeList)
                            {
                                if (!IsDyeFiltered(dyeName))
                                {
                                    var plotCtrlVM = new AmpPlotViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                    {
                                        PlotType = plotType
                                        , IsMultipleExperimentsType = IsMultipleExperimentsType
                                        , ShowMEAOptions = IsMultipleExperimentsType,
                                        AnalysisMode = m_mode,
                                        TargetName = dyeName
                                        , Title = String.Format("{0} - {1}"
                                            , LocalizationManager.AmplificationPlots
                                            , dyeName)
                                    };
                                    plotList.Add(plotCtrlVM);
                                }
                            }
                    } 
                    break;
                }
                case Plots.Melt_DerivativeCurve:
                {
                    if (m_mode == AnalysisMode.Experiment)
                    {
                            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                            {
                                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                                {
                                    if (!ShowSelectedExperimentDataOnly || SelectedPlateIndex == plateIndex || generateReportCall)
                                    {
                                        // The derivative and difference melt plots share
                                        // MeltCurveViewModel. Only ShowDifferencePlots tells them
                                        // apart: false here, true in the Melt_DifferencePlots
                                        // case.
                                        var plotCtrlVM = new MeltCurveViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                        {
                                            PlotType = plotType
                                            , PlateIndex = plateIndex
                                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                                            , ShowMEAOptions = IsMultipleExperimentsType
                                            , ShowDifferencePlots = false
                                            , AnalysisMode = m_mode
                                            , Title = String.Format("{0} ({1}. {2})"
                                            , LocalizationManager.GetLocalizedString("MeltCurveRawDerivative")
                                            , plateIndex + 1
                                            , m_multiPlateRunScreenSetModel[plateIndex].Name)
                                    };
                                        plotList.Add(plotCtrlVM);
                                    }

                                }
                            }
                    }
                    else if (m_mode == AnalysisMode.Consolidated)
                    {
                        var plotCtrlVM = new MeltCurveViewModel(Key
                            , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                        {
                            PlotType = plotType
                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                            , ShowMEAOptions = IsMultipleExperimentsType
                            , ShowDifferencePlots = false
                            , AnalysisMode = m_mode
                            , Title = String.Format("{0} {1}"
                                , LocalizationManager.Consolidated
                                , LocalizationManager.GetLocalizedString("MeltCurveRawDerivative"))
                        };
                        plotList.Add(plotCtrlVM);
                    }
                    else if (m_mode == AnalysisMode.Target)
                    {
                            var uniqueDyeList = m_multiPlateRunScreenSetModel.GetUniqueTargets();
                            foreach (var dyeName in uniqueDyeList)
                            {
                                if (!IsDyeFiltered(dyeName))
                                {
                                    var plotCtrlVM = new MeltCurveViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                    {
                                        PlotType = plotType
                                        , IsMultipleExperimentsType = IsMultipleExperimentsType
                                        , ShowMEAOptions = IsMultipleExperimentsType
                                        , ShowDifferencePlots = false
                                        , AnalysisMode = m_mode
                                        , TargetName = dyeName
                                        , Title = String.Format("{0} - {1}"
                                            , LocalizationManager.GetLocalizedString("MeltCurveRawDerivative")
                                            , dyeName)
                                    };
                                    plotList.Add(plotCtrlVM);
                                }
                            }
                    }

                    break;
                }
                case Plots.AlleleDetermination:
                {
                        // Allele determination ignores m_mode and always builds per-plate plots
                        // with AnalysisMode.Experiment. m_mode itself is left unchanged, so
                        // NoOfPlotExist below still follows the mode looked up for this type.
                        for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                        {
                            if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                            {
                                if (!ShowSelectedExperimentDataOnly || SelectedPlateIndex == plateIndex || generateReportCall)
                                {
                                    var plotCtrlVM = new AlleleDeterminationPlotViewModel(Key
                                    , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                    {
                                        PlotType = plotType
                                        , PlateIndex = plateIndex
                                        , IsMultipleExperimentsType = IsMultipleExperimentsType
                                        , ShowMEAOptions = IsMultipleExperimentsType,
                                        AnalysisMode = AnalysisMode.Experiment
                                        , Title = String.Format("{0} ({1}. {2})"
                                            , LocalizationManager.AlleleDetermination
                                            , plateIndex + 1
                                            , m_multiPlateRunScreenSetModel[plateIndex].Name)
                                    };
                                    plotList.Add(plotCtrlVM);
                                }

                            }
                        }
                    break;
                }
                case Plots.RelativeQuantity:
                {
                    if (m_mode == AnalysisMode.Experiment)
                    {
                            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                            {
                                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                                {
                                    if (!ShowSelectedExperimentDataOnly || SelectedPlateIndex == plateIndex || generateReportCall)
                                    {
                                        // The relative quantity and standard curve view models are
                                        // built without m_powerPoint, unlike the amplification and
                                        // melt plots.
                                        var plotCtrlVM = new RelativeQuantityPlotViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer)
                                        {
                                            PlotType = plotType
                                            , PlateIndex = plateIndex
                                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                                            , ShowMEAOptions = IsMultipleExperimentsType,
                                            AnalysisMode = m_mode
                                            , Title = String.Format("{0} ({1}. {2})"
                                            , LocalizationManager.GetLocalizedString("RelativeQuantity")
                                            , plateIndex + 1
                                            , m_multiPlateRunScreenSetModel[plateIndex].Name)
                                    };
                                        plotList.Add(plotCtrlVM);
                                    }
                                }
                            }
                    }
                    else if (m_mode == AnalysisMode.Consolidated)
                    {
                        var plotCtrlVM = new RelativeQuantityPlotViewModel(Key
                            , m_eventAggregator, m_experimentService, m_experimentContainer)
                        {
                            PlotType = plotType
                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                            , ShowMEAOptions = IsMultipleExperimentsType
                            , AnalysisMode = m_mode
                            , Title = String.Format("{0} {1}"
                                , LocalizationManager.Consolidated
                                , LocalizationManager.GetLocalizedString("RelativeQuantity"))
                        };
                        plotList.Add(plotCtrlVM);
                    }
                    else if (m_mode == AnalysisMode.Target)
                    {
                            var uniqueDyeList = m_multiPlateRunScreenSetModel.GetUniqueTargets();
                            foreach (var dyeName in uniqueDyeList)
                            {
                                if (!IsDyeFiltered(dyeName))
                                {
                                    var plotCtrlVM = new RelativeQuantityPlotViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer)
                                    {
                                        PlotType = plotType
                                        , IsMultipleExperimentsType = IsMultipleExperimentsType
                                        , ShowMEAOptions = IsMultipleExperimentsType
                                        , AnalysisMode = m_mode
                                        , TargetName = dyeName
                                        , Title = String.Format("{0} - {1}"
                                            , LocalizationManager.GetLocalizedString("RelativeQuantity")
                                            , dyeName)
                                    };
                                    plotList.Add(plotCtrlVM);
                                }
                            }
                    }
                    break;
                }
                case Plots.StandardCurve:
                {
                    if (m_mode == AnalysisMode.Experiment)
                    {
                            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                            {
                                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                                {
                                    if (!ShowSelectedExperimentDataOnly || SelectedPlateIndex == plateIndex || generateReportCall)
                                    {
                                        var plotCtrlVM = new StandardCurveViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer)
                                        {
                                            PlotType = plotType
                                            , PlateIndex = plateIndex
                                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                                            , ShowMEAOptions = IsMultipleExperimentsType
                                            , AnalysisMode = m_mode
                                            , Title = String.Format("{0} ({1}. {2})"
                                            , LocalizationManager.StandardCurve
                                            , plateIndex + 1
                                            , m_multiPlateRunScreenSetModel[plateIndex].Name)
                                    };
                                        // Only per-plate standard curves get
                                        // ThresholdControlSettings, tied to their plate index; the
                                        // consolidated and per-target curves below are built
                                        // without one.
                                        plotCtrlVM.ThresholdSettings = new ThresholdControlSettings(plateIndex, m_multiPlateRunScreenSetModel);
                                        plotList.Add(plotCtrlVM);
                                    }
                                }
                            }
                    }
                    else if (m_mode == AnalysisMode.Consolidated)
                    {
                        var plotCtrlVM = new StandardCurveViewModel(Key
                            , m_eventAggregator, m_experimentService, m_experimentContainer)
                        {
                            PlotType = plotType
                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                            , ShowMEAOptions = IsMultipleExperimentsType
                            , AnalysisMode = m_mode
                            , Title = String.Format("{0} {1}"
                                , LocalizationManager.Consolidated
                                , LocalizationManager.StandardCurve)
                        };
                        plotList.Add(plotCtrlVM);
                    }
                    else if (m_mode == AnalysisMode.Target)
                    {
                            var uniqueDyeList = m_multiPlateRunScreenSetModel.GetUniqueTargets();
                            foreach (var dyeName in uniqueDyeList)
                            {
                                if (!IsDyeFiltered(dyeName))
                                {
                                    var plotCtrlVM = new StandardCurveViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer)
                                    {
                                        PlotType = plotType
                                        , IsMultipleExperimentsType = IsMultipleExperimentsType
                                        , ShowMEAOptions = IsMultipleExperimentsType
                                        , AnalysisMode = m_mode
                                        , TargetName = dyeName
                                        , Title = String.Format("{0} - {1}"
                                            , LocalizationManager.StandardCurve
                                            , dyeName)
                                    };
                                    plotList.Add(plotCtrlVM);
                                }
                            }
                    }
                    break;
                }
                case Plots.Melt_DifferencePlots:
                {
                    if (m_mode == AnalysisMode.Experiment)
                    {
                            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                            {
                                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex))
                                {
                                    if (!ShowSelectedExperimentDataOnly || SelectedPlateIndex == plateIndex || generateReportCall)
                                    {
                                        // Same filtering and title pattern as the derivative melt
                                        // plots, with ShowDifferencePlots set to true.
                                        var plotCtrlVM = new MeltCurveViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                        {
                                            PlotType = plotType
                                            , PlateIndex = plateIndex
                                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                                            , ShowMEAOptions = IsMultipleExperimentsType
                                            , ShowDifferencePlots = true
                                            , AnalysisMode = m_mode
                                            , Title = String.Format("{0} ({1}. {2})"
                                            , LocalizationManager.MeltCurveDifferentPlots
                                            , plateIndex + 1
                                            , m_multiPlateRunScreenSetModel[plateIndex].Name)
                                    };
                                        plotList.Add(plotCtrlVM);
                                    }

                                }
                            }
                    }
                    else if (m_mode == AnalysisMode.Consolidated)
                    {
                        var plotCtrlVM = new MeltCurveViewModel(Key
                            , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                        {
                            PlotType = plotType
                            , IsMultipleExperimentsType = IsMultipleExperimentsType
                            , ShowMEAOptions= IsMultipleExperimentsType
                            , ShowDifferencePlots = true
                            , AnalysisMode = m_mode 
                            , Title = String.Format("{0} {1}"
                                , LocalizationManager.Consolidated
                                ,LocalizationManager.MeltCurveDifferentPlots)
                        };
                        plotList.Add(plotCtrlVM);
                    }
                    else if (m_mode == AnalysisMode.Target)
                    {
                            var uniqueDyeList = m_multiPlateRunScreenSetModel.GetUniqueTargets();
                            foreach (var dyeName in uniqueDyeList)
                            {
                                if (!IsDyeFiltered(dyeName))
                                {
                                    var plotCtrlVM = new MeltCurveViewModel(Key
                                        , m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                                    {
                                        PlotType = plotType
                                        , IsMultipleExperimentsType = IsMultipleExperimentsType
                                        , ShowMEAOptions = IsMultipleExperimentsType
                                        , ShowDifferencePlots = true
                                        , AnalysisMode = m_mode
                                        , TargetName = dyeName
                                        , Title = String.Format("{0} - {1}"
                                            , LocalizationManager.MeltCurveDifferentPlots
                                            , dyeName)
                                    };
                                    plotList.Add(plotCtrlVM);
                                }
                            }
                    }
                    break;
                }
                case Plots.PopulationDistribution:
                {
                    // Population distribution always yields exactly one plot, whatever the mode.
                    // It is built without Key, plate, target or IsMultipleExperimentsType.
                    var plotCtrlVM = new PopulationDistributionViewModel(m_eventAggregator, m_experimentService, m_experimentContainer, m_powerPoint)
                    {
                        Title = LocalizationManager.GetLocalizedString("PopulationDistribution"),
                        PlotType = plotType,
                        AnalysisMode = m_mode
                    };
                    plotList.Add(plotCtrlVM);
                    break;
                }
                // Any other plot type yields an empty list, but the old plots of that type have
                // already been removed and the counts below are still recalculated.
                default:
                    break;
            }

                // For multiple-experiment data, experiment colors are set up for every type except
                // allele determination. Each new plot then copies that type's traces setting:
                // IsEnabled decides whether one color is used across experiments, and TracesData
                // holds the trace data.
                if (IsMultipleExperimentsType)
                {
                    if(plotType != Plots.AlleleDetermination)
                        InitializeExperimentColors(plotType);

                    foreach (var plotsControlViewModelBase in plotList)
                    {
                        plotsControlViewModelBase.ApplySameColorAcrossExperiment =
                            m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(plotType).IsEnabled;

                        plotsControlViewModelBase.MultiExperimentsTracesData =
                            m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(plotType).TracesData;
                    }
                }


                // PlateCount counts unfiltered plates, regardless of the plate selection or of how
                // many plots were actually created.
                PlateCount = CalculatePlateCount();

                // In experiment mode NoOfPlotExist is the unfiltered plate count when in
                // multiple-experiment mode, and PlotTypeCount otherwise. Consolidated and target
                // modes use the number of plots just built: for example, 4 targets with 1 filtered
                // give 3. Any other mode leaves NoOfPlotExist as it was.
                if (m_mode == AnalysisMode.Experiment)
                {
                    NoOfPlotExist = IsMultipleExperimentMode ? PlateCount : PlotTypeCount;
                }
                else if (m_mode == AnalysisMode.Consolidated || m_mode == AnalysisMode.Target)
                {
                    NoOfPlotExist = plotList.Count();
                }
                
                return plotList;
        }

        /// <summary>
        /// Fixed modes take their count from the mode's name, so Mode3_2 gives 3; a name that
        /// cannot be parsed gives -1. CalculateNumberOfPage only pages when this value is above 0.
        /// </summary>
        public void CountNoOfPlotPerPage()
        {
            // A manual arrangement mode has no plot count in its name, so it counts the visible
            // plots, as GetTotalVisiblePlot does.
            NoOfPlotPerPage = GetTotalVisiblePlot(CurrentArrangeMode);
        }
        
        #endregion

        #region Private Methods
        #region Calculation Arrange mode

        /// <summary>
        /// Manual modes have no fixed capacity, so they return the number of visible children.
        /// Every other mode relies on the enum member name having a single digit at position 4:
        /// "Mode4_2" gives "4", and "Mode0" gives "0". Renaming the members changes the result.
        /// </summary>
        private int GetTotalVisiblePlot(PlotArrangementMode mode)
        {
            if (mode == PlotArrangementMode.Mode_Manual_Cascade ||
                mode == PlotArrangementMode.Mode_Manual_Default)
            {
                return PlotCtrlList.Where(list => list.IsVisible).Count();
            }

            int innerTotalPlots = 0;

            // If the character at position 4 is not a digit, the result is -1; callers that test
            // for a value above 0 then skip paging.
            if (!int.TryParse(mode.ToString().Substring(4, 1), out innerTotalPlots))
                return -1;

            return innerTotalPlots;
        }
        
        /// <summary>
        /// Hidden children are ignored both here and in every layout decision that uses this count.
        /// </summary>
        private int GetVisibleChildCount()
        {
            return PlotCtrlList.Where(p => p.IsVisible).Count();
        }

        /// <summary>
        /// When the plot selection has changed, the current mode is kept and the children are
        /// simply repositioned. Otherwise manual modes are kept as they are, and a fixed mode is
        /// replaced only if it does not fit the visible count. For example, 3 visible plots keep
        /// Mode3_2 if it is already set, but Mode4_2 turns into Mode3_1.
        /// </summary>
        private void SetCurrentArrangeMode()
        {
            if (m_isPlotSelectionChanged)
            {
                SetChildPosition(CurrentArrangeMode);
            }
            else
            {

                if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Default || CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Cascade)
                {
                    SetChildPosition(CurrentArrangeMode);
                    return;
                }
                switch (GetVisibleChildCount())
                {
                    // With no visible plots the mode falls to Mode0, and maximized flags are
                    // cleared, but only when the mode actually changes.
                    case 0:
                    {
                        if (CurrentArrangeMode != PlotArrangementMode.Mode0)
                        {
                            CurrentArrangeMode = PlotArrangementMode.Mode0;
                            ResetMaximize();
                        }
                        break;
                    }
                    case 1:
                    {
                        if (CurrentArrangeMode != PlotArrangementMode.Mode1)
                        {
                            CurrentArrangeMode = PlotArrangementMode.Mode1;
                        }
                        break;
                    }
                    case 2:
                    {
                        // Two visible plots accept either two-plot variant, and Mode2_2 is the
                        // default.
                        if (CurrentArrangeMode != PlotArrangementMode.Mode2_2 && CurrentArrangeMode != PlotArrangementMode.Mode2_1)
                        {
                            CurrentArrangeMode = PlotArrangementMode.Mode2_2;
                        }
                        break;
                    }
                    case 3:
                    {
                        if (CurrentArrangeMode != PlotArrangementMode.Mode3_1 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode3_2 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode3_3 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode3_4)
                        {
                            CurrentArrangeMode = PlotArrangementMode.Mode3_1;
                        }
                        break;
                    }
                    case 4:
                    {
                        if (CurrentArrangeMode != PlotArrangementMode.Mode4_1 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode4_2 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode4_3 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode4_4 &&
                            CurrentArrangeMode != PlotArrangementMode.Mode4_5)
                        {
                            CurrentArrangeMode = PlotArrangementMode.Mode4_1;
                        }
                        break;
                    }
                    case 5:
                    {
                        // Five plots get a five-plot layout only outside multiple-experiment mode.
                        // In multiple-experiment mode they use Mode4_1, so the fifth plot is paged
                        // onto a second page.
                        if (!IsMultipleExperimentMode)
                        {
                            if (CurrentArrangeMode != PlotArrangementMode.Mode5_1 &&
                                CurrentArrangeMode != PlotArrangementMode.Mode5_2 &&
                                CurrentArrangeMode != PlotArrangementMode.Mode5_3 &&
                                CurrentArrangeMode != PlotArrangementMode.Mode5_4)
                            {
                                CurrentArrangeMode = PlotArrangementMode.Mode5_1;
                            }
                        }
                        else
                        {
                            CurrentArrangeMode = PlotArrangementMode.Mode4_1;
                        }
                        break;
                    }
                    default:
                    {
                        // Six or more visible plots always use the four-per-page layout, which
                        // splits them across pages.
                        CurrentArrangeMode = PlotArrangementMode.Mode4_1;
                        break;
                    }
                }
                SetChildPosition(CurrentArrangeMode);
            }
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Works out the paging for the visible children. Outside multiple-experiment mode
        /// everything sits on one page, and the last page is never marked partial. In
        /// multiple-experiment mode, lastPage is true only when the last page is partly filled.
        /// Example: 10 visible plots at 4 per page give noOfPage 3, lastPage true and
        /// lastPagePlotCount 2; 8 plots give 2 pages and lastPage false.
        /// </summary>
        private void CalculateNumberOfPage(out int lastPagePlotCount, out bool lastPage, out int noOfPage)
        {
            lastPagePlotCount = 0;
            lastPage = false;
            noOfPage = 0;


            int totalPlot = 0;

            totalPlot = GetVisibleChildCount();

            if (!IsMultipleExperimentMode)
            {
	  	        noOfPage = 1;  
	            lastPage = false; 
                return; 
            }

            // Requiring NoOfPlotPerPage above 0 avoids dividing by zero and skips the -1 from an
            // unparsed mode name. In those cases noOfPage stays 0, and so does the result when no
            // plots are visible.
            if (IsMultipleExperimentMode && NoOfPlotPerPage > 0)
            {
                if (totalPlot % NoOfPlotPerPage != 0)
                {
                    noOfPage = (totalPlot / NoOfPlotPerPage) + 1;
                    lastPage = true;
                    lastPagePlotCount = totalPlot % NoOfPlotPerPage;
                }
                else
                {
                    noOfPage = (totalPlot / NoOfPlotPerPage);
                    lastPage = false;
                }
            }
        }

        /// <summary>
        /// Gives every child in PlotCtrlList its Top, Left, Height and Width for the given mode.
        /// The page count from CalculateNumberOfPage has to be worked out first, because the dock
        /// panel width and the last-page layout both depend on it.
        /// </summary>
        private void SetChildPosition(PlotArrangementMode mode)
        {
            int currentIndex = 0;
            bool lastPage;
            int remainingPlot, noOfPage;
            CalculateNumberOfPage(out remainingPlot, out lastPage, out noOfPage);
            NoOfPage = noOfPage;

            ArrangeModePosition position = new ArrangeModePosition();

            if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Cascade)
            {
                // Cascade stays one page wide. Every other mode makes the dock panel hold one page
                // width per page, so with Width 1005 and 3 pages it becomes 3000. With 0 pages the
                // width becomes 0.
                WidthOfDockPanel = (Width - 5);
            }
            else
            {
                WidthOfDockPanel = (Width - 5) *NoOfPage;
            }

            int pageNo = 1;
            foreach (PlotsChildControlViewModel child in PlotCtrlList)
            {
                if (child.IsVisible)
                {
                    // Manual default keeps each child's own position but still advances
                    // currentIndex, so the index order matches the other modes.
                    if (mode != PlotArrangementMode.Mode_Manual_Default)
                    {
                        // NoOfPage - pageNo == 0 means this child is on the last page. When that
                        // page is only partly filled, the children are laid out using only the
                        // remaining count, so they fill the page.
                        if (lastPage && NoOfPage - pageNo == 0 && CurrentArrangeMode != PlotArrangementMode.Mode_Manual_Cascade)
                        {
                            position.SetLastPagePlotPosition(mode,
                                                             remainingPlot,
                                                             pageNo,
                                                             currentIndex,
                                                             Height,
                                                             Width - 5);
                        }
                        else
                        {
                            // In cascade mode, selected children are skipped in this pass, without
                            // advancing currentIndex and without the maximize check below, and are
                            // placed in the second loop.
                            if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Cascade &&
                                child.IsSelected)
                            {
                                continue;
                            }
                            position.SetPosition(mode,
                                                 currentIndex,
                                                 Height,
                                                 Width - 5,
                                                 pageNo);
                        }
                        child.Top = position.Top;
                        child.Left = position.Left;
                        child.Height = position.Height;
                        child.Width = position.Width;
                    }
                    currentIndex++;

                    // Fixed modes move to the next page after NoOfPlotPerPage children, and the
                    // index restarts at 0 there. Example: at 4 per page, the fifth visible child
                    // gets pageNo 2 and index 0.
                    if (CurrentArrangeMode != PlotArrangementMode.Mode_Manual_Cascade && 
                        CurrentArrangeMode != PlotArrangementMode.Mode_Manual_Default && 
                        NoOfPlotPerPage != 0 && 
                        currentIndex % NoOfPlotPerPage == 0)
                    {
                        pageNo++;
                        currentIndex = 0;
                    }
                }
                else
                {
                    // Hidden children are collapsed to zero size at the origin, so they take no
                    // space in the layout.
                    child.Top = 0;
                    child.Left = 0;
                    child.Height = 0;
                    child.Width = 0;
                }
                
                // A maximized child is maximized again after the new positions are set, so the
                // layout above does not shrink it; this also covers hidden children.
                if (child.IsMaximized)
                {
                   child.Maximize(true);
                }
            }

            // Selected, non-maximized children in cascade mode are placed after all the unselected
            // ones. currentIndex is not advanced inside this loop, so all such children get the
            // same position.
            if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Cascade)
            {
                foreach (PlotsChildControlViewModel child in PlotCtrlList)
                {
                    if(child.IsSelected && !child.IsMaximized)
                    {
                        position.SetPosition(mode,
                                                currentIndex,
                                                Height,
                                                Width - 5,
                                                pageNo);
                        child.Top = position.Top;
                        child.Left = position.Left;
                        child.Height = position.Height;
                        child.Width = position.Width;
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the IsMaximized flag on each maximized child; sizes and positions are left
        /// for SetChildPosition to set.
        /// </summary>
        private void ResetMaximize()
        {
            foreach (PlotsChildControlViewModel child in PlotCtrlList)
            {
                if (child.IsMaximized)
                {
                    child.IsMaximized = false;
                }
            }
        }

        /// <summary>
        /// Index works as a stacking order: the selected child gets one more than the highest Index
        /// among the others. Example: if the others have 2 and 5, it gets 6. With no other
        /// children, or only non-positive indices, it gets 1.
        /// </summary>
        private void BringChildToFront(PlotsChildControlViewModel selectedChild)
        {
            int maxIndex = 0;
            foreach (PlotsChildControlViewModel child in PlotCtrlList)
            {
                if (child != selectedChild && maxIndex < child.Index)
                {
                    maxIndex = child.Index;
                }
            }
            selectedChild.Index = maxIndex + 1;
        }

        /// <summary>
        /// The order matters: first a maximized child is stretched to full height, then a child
        /// whose bottom sticks out is moved up, and finally any child at least as tall as the area
        /// is clamped to Height with Top 0. Example: with Height 600, a child with Top 500 and
        /// Height 200 moves to Top 400.
        /// </summary>
        private void CheckChildHeight()
        {
            foreach (PlotsChildControlViewModel child in PlotCtrlList)
            {
                if (child.IsMaximized && child.Height < Height)
                {
                    child.Height = Height;
                }

                if ((Height - child.Top - child.Height) < 0)
                {
                    child.Top = Height - child.Height;
                }

                if (child.Height >= Height)
                {
                    child.Height = Height;
                    child.Top = 0;
                }
            }
        }

        /// <summary>
        /// A negative Left is set to 0 first, then a child at least as wide as the area is clamped
        /// to Width at Left 0. Finally a child whose right edge sticks out is moved left by the
        /// overflow: with Width 800, Left 700 and Width 200, the offset is -100 and Left becomes
        /// 600. Maximized children are first widened to full width.
        /// </summary>
        private void CheckChildWidth()
        {
            foreach (PlotsChildControlViewModel child in PlotCtrlList)
            {
                if (child.IsMaximized && child.Width < Width)
                {
                    child.Width = Width;
                }
                if (child.Left < 0)
                {
                    child.Left = 0;
                }

                if (child.Width >= Width)
                {
                    child.Width = Width;
                    child.Left = 0;
                }
                if ((Width - child.Left - child.Width) < 0)
                {
                    double offset = Width - child.Left - child.Width;
                    child.Left = child.Left + offset;
                }
            }
        }

        /// <summary>
        /// Counts the plates that are not filtered; if every plate is filtered the result is 0.
        /// </summary>
        private int CalculatePlateCount()
        {
            int count = 0;
            for (int index = 0; index < m_multiPlateRunScreenSetModel.PlateCount; index++)
            {
                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(index))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Titles are changed only for single-experiment data; for multiple experiments the
        /// generated titles, which carry the plate number and name or the target, stay unchanged.
        /// Every plot of the selected type gets the new title.
        /// </summary>
        private void ModifyGraphTitle(ModifyTitleData data)
        {
            if (!IsMultipleExperimentsType)
            {
                foreach (var plot in PlotCtrlList)
                {
                    if (plot.PlotType == data.SelectedPlot)
                    {
                        plot.Title = data.Title;
                    }
                }
            }
        }
        

        /// <summary>
        /// Set the plot location for the manual default mode:
        /// Take current page height and width and place the plot a quarter in, at half the page size. 
        /// While a visible plot is already in that location, move the location down and right by 35 and compare again. 
        /// </summary>
        private void SetPlotLocationManualDefaultMode(PlotsChildControlViewModel child)
        {
            //Assume Four Page Arrangement
            child.Top = Height/4;
            // Example: with Width 805 and Height 600 the child starts at Top 150 and Left 200,
            // with size 400 by 300.
            child.Left = (Width - 5)/4;
            child.Width = (Width - 5)/2;
            child.Height = Height/2;
            
            // The child itself is excluded from the check; otherwise it would always match its own
            // position and the loop would never end. Only an exact match of both Top and Left
            // counts as occupied.
            while (PlotCtrlList.Any(p => p.IsVisible && p != child && p.Top == child.Top && p.Left == child.Left))
            {
                child.Top += 35;
                child.Left += 35;
            }
        }

        #endregion
        #endregion  
    }
}
