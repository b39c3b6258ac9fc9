/*
 * Keeps the per-target plots in step with the targets of the multi-plate run, and captures the
 * plot area as a PNG for PowerPoint, print pages or the report module. When a watched property
 * changes in Target analysis mode, plots are created for targets that have none, and plots whose
 * target has gone are hidden, unhooked, disposed and removed before the layout is reapplied.
 * Before each capture, the selection and dialog bars are cleared on every plot; afterwards the
 * selection is restored by plot type and FinishImportEvent is published. The m_isGenerated flag
 * blocks repeated exports until SendImageToReportModule(element) resets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        /// <summary>
        /// Acts only when the resolved analysis mode is Target; every other mode returns without
        /// touching the plots.
        /// </summary>
        void PlateProtocolModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Configuration.AnalysisMode analysisMode;
            // Outside multiple-experiment types, and when multiple-experiment mode is off, the
            // mode counts as Experiment, so the handler exits. With no selected child, the
            // AmpPlots entry of m_analysisModeList decides instead of the child's plot type.
            if (IsMultipleExperimentsType)
            {
                if (SelectedChild == null)
                {
                    analysisMode = IsMultipleExperimentMode ? m_analysisModeList[Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots] : Configuration.AnalysisMode.Experiment;
                }
                else
                {
                    analysisMode = IsMultipleExperimentMode ? m_analysisModeList[SelectedChild.PlotType] : Configuration.AnalysisMode.Experiment;
                }
            }
            else
            {
                analysisMode = Configuration.AnalysisMode.Experiment;
            }
            if (analysisMode != Configuration.AnalysisMode.Target)
            {
                return;
            }
            var newTargetNames = new List<string>();
            var removedTargetNames = new List<string>();
            var targetNameListOfMultiRun = m_multiPlateRunScreenSetModel.GetUniqueTargets();

            // Dye-filtered targets are left out, so an existing plot for such a target lands in
            // the removed set below.
            foreach (var targetName in targetNameListOfMultiRun)
            {
                if (IsDyeFiltered(targetName) == false)
                {
                    newTargetNames.Add(targetName);
                }
            }
            List<string> currPlotTargetNames = new List<string>();
            List<Plots> plotTypeList = new List<Plots>();
            // Each child's content is read as PlotsControlViewModelBase to gather the distinct
            // target names already plotted and the distinct plot types configured for Target mode.
            for (int i = 0; i < PlotCtrlList.Count; i++)
            {
                PlotsControlViewModelBase plot = PlotCtrlList[i].Content as PlotsControlViewModelBase;
                if (!string.IsNullOrEmpty(plot.TargetName) && !currPlotTargetNames.Contains(plot.TargetName))
                {
                    currPlotTargetNames.Add(plot.TargetName);
                }
                // plotTypeList limits which plot types get regenerated when new targets appear.
                if (!plotTypeList.Contains(plot.PlotType) && m_analysisModeList[plot.PlotType] == Configuration.AnalysisMode.Target)
                {
                    plotTypeList.Add(plot.PlotType);
                }
            }
            int count = currPlotTargetNames.Count;
            // After this loop, newTargetNames holds only targets that have no plot yet.
            // removedTargetNames holds plotted targets that are no longer present. Example: plots
            // exist for A and B and the runs give B and C, so new = {C} and removed = {A}.
            for (int i = 0; i < count; i++)
            {
                if (newTargetNames.Contains(currPlotTargetNames[i]) == true)
                {
                    newTargetNames.Remove(currPlotTargetNames[i]);
                }
                else
                {
                    removedTargetNames.Add(currPlotTargetNames[i]);
                }
            }
            int removeIndex;
            if (newTargetNames.Count > 0)
            {
                var newPlots = new List<PlotsControlViewModelBase>();
                // GenerateNewPlots runs once per Target-mode plot type, and every plot it returns
                // becomes a child through CreateNewChild.
                foreach (var plotType in plotTypeList)
                {
                    newPlots.AddRange(GenerateNewPlots(plotType, false));
                }
                for (int i = 0; i < newPlots.Count; i++)
                {
                    CreateNewChild(newPlots[i]);
                }
            }
            if (removedTargetNames.Count > 0)
            {
                // Matches are gathered first and removed afterwards, because removing from
                // PlotCtrlList during the indexed loop would shift later entries and skip some.
                List<PlotsChildControlViewModel> removePlots = new List<PlotsChildControlViewModel>();
                for (int i = 0; i < PlotCtrlList.Count; i++)
                {
                    IMultipleExperiments exp = PlotCtrlList[i].Content as IMultipleExperiments;
                    // Only Target-mode experiment plots are candidates, so plots in other modes
                    // stay even if their TargetName matches.
                    if (exp != null && exp.AnalysisMode == Configuration.AnalysisMode.Target)
                    {
                        var expPlot = exp as PlotsControlViewModelBase;
                        if (expPlot != null && removedTargetNames.Contains(expPlot.TargetName))
                        {
                            PlotCtrlList[i].IsVisible = false;
                            removePlots.Add(PlotCtrlList[i]);
                        }
                    }
                }
                for (removeIndex = 0; removeIndex < removePlots.Count; removeIndex++)
                {
                    PlotCtrlList.Remove(removePlots[removeIndex]);
                    var ctrlBase = removePlots[removeIndex].Content as PlotsControlViewModelBase;
                    // Both handlers are detached so a removed view model can no longer raise
                    // events into this instance. It is then disposed if it implements IDisposable.
                    ctrlBase.PropertyChanged -= Child_PropertyChanged;
                    var plotViewModel = removePlots[removeIndex].Content as PlotsControlViewModelBase;
                    if (plotViewModel != null)
                    {
                        plotViewModel.PropertyChanged -= PlotViewModel_PropertyChanged;
                    }

                    var disposable = ctrlBase as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            // The arrangement is recomputed only when a plot was added or removed.
            if (newTargetNames.Count > 0 || removedTargetNames.Count > 0)
            {
                SetCurrentArrangeMode();
            }
        }

        /// <summary>
        /// Goes through SendImage with AllDataResults, which selects the PowerPoint path and keeps
        /// the m_isGenerated guard.
        /// </summary>
        public void AddToPowerPoint(FrameworkElement element)
        {
            SendImage(element, PageType.AllDataResults);
        }

        public ReportPageData GetDataForPrint(FrameworkElement element)
        {
            // Remembers the plot type of the selected child, defaulting to AmpPlots. If several
            // are selected, the last one in list order wins.
            Plots currentPlot = Plots.AmpPlots;
            foreach (var controlViewModel in PlotCtrlList)
            {
                if (controlViewModel.IsSelected)
                    currentPlot = controlViewModel.PlotType;
                controlViewModel.IsShowDialogBarOnPlots = false;
                controlViewModel.IsSelected = false;
                SetPlotControlViewModelSelected(controlViewModel);
            }

            // Index 1 gives ConsolidatedSlideImageIndex 0 in GetImageData.
            var imageData = GetImageData(1, element);
            imageData.Tag = "PlotImage";

            var window = new ReportPageData
            {
                PageType = PageType.ResultPlots,
                Title = Localization.LocalizationManager.GraphicalDisplays
            };
            window.ReportDataCollection.Add(imageData);
            // Selection is restored on every child whose plot type equals the remembered one, so
            // more than one child can end up selected.
            foreach (var controlViewModel in PlotCtrlList)
            {
                if (controlViewModel.PlotType.Equals(currentPlot))
                {
                    controlViewModel.IsSelected = true;
                    SetPlotControlViewModelSelected(controlViewModel);
                }
                controlViewModel.IsShowDialogBarOnPlots = true;
            }
            if (SelectedChild != null)
            {
                // Tells listeners under this view model's Key which child title is active once the
                // capture is done.
                m_eventAggregator.GetEvent<FinishImportEvent>().Publish(new KeyValuePair<string, string>(Key, SelectedChild.Title));
            }

            return window;
        }
        private void SendImage(FrameworkElement element, PageType pageType)
        {
            // After a successful export, later calls do nothing until the flag is reset.
            if (m_isGenerated)
                return;
            Plots currentPlot = Plots.AmpPlots;
            foreach (var controlViewModel in PlotCtrlList)
            {
                if (controlViewModel.IsSelected)
                    currentPlot = controlViewModel.PlotType;
                controlViewModel.IsShowDialogBarOnPlots = false;
                controlViewModel.IsSelected = false;
                SetPlotControlViewModelSelected(controlViewModel);
            }
            if (pageType == PageType.AllDataResults)
            {
                // The index sits after m_totalCount; for example, m_totalCount 3 gives ImageIndex
                // 5 and consolidated index 4.
                AddToPowerPoint(2 + m_totalCount, element);
            }
            else
            {
                SendImageToReportModule(2 + m_totalCount, element);
            }
            foreach (var controlViewModel in PlotCtrlList)
            {
                if (controlViewModel.PlotType.Equals(currentPlot))
                {
                    controlViewModel.IsSelected = true;
                    SetPlotControlViewModelSelected(controlViewModel);
                }
                controlViewModel.IsShowDialogBarOnPlots = true;
            }
            if (SelectedChild != null)
            {
                m_eventAggregator.GetEvent<FinishImportEvent>().Publish(new KeyValuePair<string, string>(Key, SelectedChild.Title));
            }
        }

        public void AddToPowerPoint(int imageIndex, FrameworkElement element)
        {
            // Without a service nothing is sent and m_isGenerated stays false, so a later call can
            // still export.
            if (PowerPointService == null)
                return;
            var imageData = GetImageData(imageIndex, element);
            PowerPointService.SendToSlide(imageData);
            m_isGenerated = true;
        }

        public void SendImageToReportModule(int imageIndex, FrameworkElement element)
        {

            // When the report is not marked modified, nothing is published and the flag is left
            // unchanged.
            if (IsModified_Report == false)
            {
                return;
            }
            var imageData = GetImageData(imageIndex, element);
            imageData.PageType = PageType.ResultPlots;
            // The image is published under this Key, tagged for the ResultPlots module.
            m_eventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(Key, new KeyValuePair<ResultsModule, ImageData>(ResultsModule.ResultPlots, imageData)));
            m_isGenerated = true;
            return;
        }

        private static ImageData GetImageData(int imageIndex, FrameworkElement element)
        {
            // Renders the element to PNG. The consolidated-slide index is always one below
            // ImageIndex.
            return new ImageData
            {
                Title = Localization.LocalizationManager.GetLocalizedString("ConsolidatedPlots"),
                ImageIndex = imageIndex,
                Image = ImageHelper.GenerateImage(element, ImageType.Png),
                AddedInConsolidatedSlide = false,
                ConsolidatedSlideImageIndex = imageIndex - 1
            };
        }

        public void SendImageToReportModule(FrameworkElement element)
        {
            // Clears the flag first, so a report capture runs even after an earlier PowerPoint or
            // report export.
            m_isGenerated = false;
            SendImage(element, PageType.ResultPlots);
        }

        /// <summary>
        /// Uses the same 2 + m_totalCount index as the element-based path and honours the same
        /// guard.
        /// </summary>
        public void AddToPowerPoint(System.Drawing.Image image)
        {
            if (m_isGenerated)
                return;
            AddToPowerPoint(2 + m_totalCount, image);
        }



        public void AddToPowerPoint(int imageIndex, System.Drawing.Image image)
        {
            if (PowerPointService == null)
                return;
            // The image is sent as given, with a fixed title, instead of being rendered from an
            // element.
            var imageData = new ImageData
            {
                Title = "Graphical Displays",
                ImageIndex = imageIndex,
                Image = image,
                AddedInConsolidatedSlide = false,
                ConsolidatedSlideImageIndex = imageIndex - 1

            };
            PowerPointService.SendToSlide(imageData);
            m_isGenerated = true;
        }
    }
}
