/*
 * Manages the child plot windows of a plots area. It tears them down, removes or regenerates plots
 * when experiment or dye filters change, and coordinates selection, visibility, drag-swap and
 * geometry changes raised by each child. Child_PropertyChanged is the hub: selecting a child
 * deselects its siblings, hiding a child hands selection to a fallback and re-arranges the area, a
 * drop ends a swap by exchanging geometry, and geometry or selection changes are published through
 * SavePlotWindowLocationData. RetrievePlotWindowLocationData works the other way, restoring each
 * child from stored chart settings while m_isRetrivingPlotLocationData holds back the save and
 * re-arrange paths. Image export counts the visible matching plots and sends images to a slide
 * service with a running index.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Model.Analysis;
    using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
    using Agilent.AriaMx.Module.Analysis.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        /// <summary>
        /// Detaches this view model's handlers from each child and its content, lets cleanable
        /// content release its resources, then clears Content so the child no longer holds its
        /// plot. The children themselves stay in PlotCtrlList.
        /// </summary>
        private void DisposePlots()
        {
            if (PlotCtrlList.Count > 0)
            {
                foreach (PlotsChildControlViewModel child in PlotCtrlList)
                {
                    child.PropertyChanged -= Child_PropertyChanged;

                    PlotsControlViewModelBase plotVM = child.Content as PlotsControlViewModelBase;

                    if (plotVM != null)
                        plotVM.PropertyChanged -= PlotViewModel_PropertyChanged;

                    ICleanable cleanable = child.Content as ICleanable;

                    if (cleanable != null)
                        cleanable.CleanUp();

                    child.Content = null;
                }
            }
        }

        /// <summary>
        /// Returns the area to an empty state: selection, child lists, visibility states,
        /// arrangement modes back to Mode0, remembered selections, plate, plot and page counters,
        /// and the analysis mode list. It unsubscribes no handlers; DisposePlots does that.
        /// </summary>
        private void CleanUp()
        {
            m_isDispose = true;

            this.SelectedChild = null;

            m_isAutoArrangementMode = false;

            this.PlotCtrlList.Clear();
            
            this.VisiblePlotList.Clear();

            m_plotsVisibileStates.Clear();

            this.CurrentArrangeMode = PlotArrangementMode.Mode0;

            this.PreviousArrangeMode = PlotArrangementMode.Mode0;

            m_selectedPlots = Plots.None;

            m_lastSelectedChild = null;

            m_lastMEASelectedChild = null;

            m_isDispose = false;

            m_plateCount = 0;

            m_plateTypeCount = 0;

            m_noOfPlotExist = 0;

            m_noOfPlotPerPage = 0;

            m_noOfPage = 0;

            m_analysisModeList.Clear();
        }

        /// <summary>
        /// Hosts the view in an open popup whose content control has Opacity 0, so the view joins a
        /// live visual tree and can lay out and render without being seen. The caller keeps both
        /// out values and must pass them to DisposePopup to detach the view again.
        /// </summary>
        private void InitializePopup(out Popup popup, out ContentControl popupContent, FrameworkElement view)
        {
            popup = new Popup();
            popup.AllowsTransparency = true;
            popupContent = new ContentControl();
            popupContent.Opacity = 0;
            popup.Child = popupContent;
            popupContent.Content = view;
            popup.IsOpen = true;

            popup.RefreshDependencyObject();
        }

        /// <summary>
        /// Breaks the chain from popup to content control to view before closing the popup, so the
        /// view is released from the popup's tree.
        /// </summary>
        private void DisposePopup(Popup popup, ContentControl popupContent)
        {
            popupContent.Content = null;
            popupContent = null;
            popup.Child = null;
            popup.IsOpen = false;
            popup = null;
        }

        /// <summary>
        /// Enabling a filter gathers the matching children in a first pass and removes them in a
        /// second, so PlotCtrlList is never changed while it is being indexed. Each removed child
        /// has both handlers detached and its content cleaned. Disabling a filter regenerates plots
        /// for the recorded plot types and adds them as new children. The plate count and
        /// NoOfPlotExist are recomputed after every call, whatever the filter type.
        /// </summary>
        private void FilterModel_FilterChanged(object sender, FilterChangedEventArgs e)
        {
            if (e.FilterType == FilterType.Experiment) // Experiment/Plate filter
            {
                if (e.Enabled == true)
                {
                    // Find the plots of the filtered plate.
                    var excludePlotCollection = new List<PlotsChildControlViewModel>();
                    // Only plots of the filtered plate whose analysis mode is Experiment match.
                    for (int i = 0; i < PlotCtrlList.Count; i++)
                    {
                        PlotsControlViewModelBase plotVM = PlotCtrlList[i].Content as PlotsControlViewModelBase;

                        if (plotVM != null && plotVM.PlateIndex == e.PlateIndex &&
                            ((IMultipleExperiments)plotVM).AnalysisMode == AnalysisMode.Experiment)
                        {
                            // When ShowSelectedExperimentDataOnly is false the child is hidden
                            // before it is removed. Otherwise it is removed with its visibility
                            // unchanged.
                            if(ShowSelectedExperimentDataOnly == false)
                                PlotCtrlList[i].IsVisible = false;

                            excludePlotCollection.Add(PlotCtrlList[i]);
                        }
                    }

                    // Removal happens here, after the scan, so that removing entries cannot shift
                    // the indexes the scan is still using.
                    for (int i = 0; i < excludePlotCollection.Count; i++)
                    {
                        PlotCtrlList.Remove(excludePlotCollection[i]);

                        PlotsControlViewModelBase excludedPlotVM = excludePlotCollection[i].Content as PlotsControlViewModelBase;
                        // Should remove this handler to free DataPlotViewModel.
                        excludedPlotVM.PropertyChanged -= Child_PropertyChanged;

                        // Should remove this handler to free DataPlotViewModel.
                        PlotsControlViewModelBase plotVM = excludePlotCollection[i].Content as PlotsControlViewModelBase;
                        if (plotVM != null)
                            plotVM.PropertyChanged -= PlotViewModel_PropertyChanged;

                        // The content is cleaned only after it has been taken out of the list and
                        // its handlers are gone.
                        ICleanable cleanable = excludedPlotVM as ICleanable;
                        if (cleanable != null)
                            cleanable.CleanUp();
                    }

                    // Need to set arrange mode
                    SetCurrentArrangeMode();
                }
                else
                {
                    // Get exist multi-target plot types of visible + excluded filter list
                    var plotList = m_plotsVisibileStates.Where((plot) =>
                    m_analysisModeList[plot.Key] == AnalysisMode.Experiment)
                    .Select((plot) => plot.Key);

                    // Create the pair for multi-target plot of non-filtered plate(s).
                    List<PlotsControlViewModelBase> plots = new List<PlotsControlViewModelBase>();
                    // The query above is deferred and is evaluated here. It selects every plot
                    // type whose analysis mode is Experiment, whatever its visibility flag.
                    // GenerateNewPlots can return several plots for one type, so AddRange is used.
                    foreach (Plots plot in plotList)
                    {
                        plots.AddRange(GenerateNewPlots(plot, false));
                    }


                    // All plots are generated before any child is created from them.
                    for (int i = 0; i < plots.Count; i++)
                    {
                        CreateNewChild(plots[i]);
                    }

                    // Need to set arrange mode
                    SetCurrentArrangeMode();
                }
            }
            else if (e.FilterType == FilterType.Dye)
            {
                // Only content that is IMultipleExperiments in Target mode, is a
                // PlotsControlViewModelBase, and has a TargetName equal to e.Filter matches. Any
                // other content is skipped.
                if (e.Enabled == true)
                {
                    // Find the filtered target.
                    var excludePlotCollection = new List<PlotsChildControlViewModel>();
                    for (int i = 0; i < PlotCtrlList.Count; i++)
                    {
                        IMultipleExperiments multiData = PlotCtrlList[i].Content as IMultipleExperiments;

                        if (multiData == null || multiData.AnalysisMode != AnalysisMode.Target)
                            continue;

                        PlotsControlViewModelBase plotVM = multiData as PlotsControlViewModelBase;

                        if (plotVM == null)
                            continue;

                        if (plotVM.TargetName == e.Filter)
                        {
                            if(ShowSelectedExperimentDataOnly == false)
                                PlotCtrlList[i].IsVisible = false;

                            excludePlotCollection.Add(PlotCtrlList[i]);
                        }
                    }

                    for (int i = 0; i < excludePlotCollection.Count; i++)
                    {
                        PlotCtrlList.Remove(excludePlotCollection[i]);

                        // Should remove this handler to free DataPlotViewModel.
                        PlotsControlViewModelBase excludedPlotVM = excludePlotCollection[i].Content as PlotsControlViewModelBase;
                        excludedPlotVM.PropertyChanged -= Child_PropertyChanged;

                        // Should remove this handler to free DataPlotViewModel.
                        PlotsControlViewModelBase plotVM = excludePlotCollection[i].Content as PlotsControlViewModelBase;
                        if (plotVM != null)
                            plotVM.PropertyChanged -= PlotViewModel_PropertyChanged;

                        ICleanable cleanable = excludedPlotVM as ICleanable;
                        if (cleanable != null)
                            cleanable.CleanUp();
                    }

                    // Need to set arrange mode
                    SetCurrentArrangeMode();
                }
                else
                {
                    // Unlike the experiment branch, only plot types whose visibility flag is true
                    // are regenerated here.
                    var plotList = m_plotsVisibileStates.Where((plot) =>
                        plot.Value == true &&
                        m_analysisModeList[plot.Key] == AnalysisMode.Target)
                        .Select((plot) => plot.Key);

                    // Create the pair for multi-target plot of non-filtered plate(s).
                    List<PlotsControlViewModelBase> plots = new List<PlotsControlViewModelBase>();
                    foreach (Plots plot in plotList)
                    {
                        plots.AddRange(GenerateNewPlots(plot, false));
                    }

                    for (int i = 0; i < plots.Count; i++)
                    {
                        CreateNewChild(plots[i]);
                    }

                    // Need to set arrange mode
                    SetCurrentArrangeMode();
                }
            }

            // Counts the plates that the plate filter does not exclude. For example, four plates
            // with one of them filtered give PlateCount 3.
            int plateCount = 0;
            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
            {
                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    ++plateCount;
            }

            PlateCount = plateCount;


            // In experiment mode, NoOfPlotExist takes PlateCount when several experiments are
            // shown and PlotTypeCount otherwise. Consolidated and target modes count the children
            // left after the removals or additions above. Any other mode leaves it unchanged.
            if (m_mode == AnalysisMode.Experiment)
            {
                NoOfPlotExist = IsMultipleExperimentMode ? PlateCount : PlotTypeCount;
            }
            else if (m_mode == AnalysisMode.Consolidated || m_mode == AnalysisMode.Target)
                NoOfPlotExist = PlotCtrlList.Count();
        }

        /// <summary>
        /// Raises this area's IsModified_Report whenever a plot reports itself modified. The flag
        /// is only ever set to true, so a plot that clears its own flag does not clear the area's.
        /// </summary>
        private void PlotViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModified_Report")
            {
                PlotsControlViewModelBase plotsControlViewModelBase = sender as PlotsControlViewModelBase;
                if (plotsControlViewModelBase == null)
                    return;

                if (plotsControlViewModelBase.IsModified_Report == true)
                {
                    IsModified_Report = true;
                }

            }
        }


        /// <summary>
        /// Dispatches on the changed property name. The direct cast means the sender must be a
        /// PlotsChildControlViewModel, or an InvalidCastException is thrown.
        /// </summary>
        private void Child_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            PlotsChildControlViewModel child = (PlotsChildControlViewModel)sender;
            // A newly selected child deselects every other selected child, so at most one stays
            // selected. The remembered last selection is copied from SelectedChild before that
            // field is replaced below, so it holds the previously selected child. It is kept
            // separately for multiple-experiment and single mode.
            if (e.PropertyName == "IsSelected" && !m_isInitializePlot && child.IsSelected == true)
            {
                if (this.SelectedChild != child)
                {
                    foreach (PlotsChildControlViewModel item in this.PlotCtrlList)
                    {
                        if (item != child && item.IsSelected == true)
                        {
                            item.IsSelected = false;
                            this.SetPlotControlViewModelSelected(item);
                        }
                    }

                    if (IsMultipleExperimentMode == true && this.m_lastMEASelectedChild != this.SelectedChild)
                    {
                        this.m_lastMEASelectedChild = this.SelectedChild;
                    }

                    if (IsMultipleExperimentMode == false && this.m_lastSelectedChild != this.SelectedChild)
                    {
                        this.m_lastSelectedChild = this.SelectedChild;
                    }
                }
                // Only a visible child becomes SelectedChild and is brought to the front. A hidden
                // child can be IsSelected without becoming SelectedChild.
                if (child.IsVisible == true)
                {
                    this.SelectedChild = child;

                    this.BringChildToFront(child);
                }
            }

            // Visibility changes are ignored while locations are being restored, because
            // RetrievePlotWindowLocationData sets IsVisible itself and positions the children once
            // at the end.
            if (e.PropertyName == "IsVisible" && !m_isRetrivingPlotLocationData)
            {
                bool isChildVisibleChanged = false;
                if (child.IsVisible == true)
                {
                    // A plot that becomes visible is selected, and in Mode_Manual_Default it is
                    // given a manual-default location.
                    if (child.Content is PlotsControlViewModelBase)
                    {
                        child.IsSelected = true;
                        this.SetPlotControlViewModelSelected(child);
                    }

                    if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Default)
                        SetPlotLocationManualDefaultMode(child);
                }
                else
                {
                    // A hidden child loses both its selection and its maximized state.
                    child.IsSelected = false;

                    child.IsMaximized = false;
                    this.SetPlotControlViewModelSelected(child);

                    // When the hidden child was SelectedChild, a fallback is chosen in this order.
                    // First comes the remembered last selection for the current mode, if it is
                    // visible and its plot type is still in the list; in multiple-experiment mode
                    // it must also differ in plot type from the hidden child. Next comes the first
                    // other visible child in list order. For example, if A is hidden, B is hidden
                    // and C is visible, with no remembered selection, C is selected.
                    if (this.SelectedChild == child)
                    {
                        if (IsMultipleExperimentMode == false && this.m_lastSelectedChild != null && this.m_lastSelectedChild.IsVisible == true)
                        {
                            if (this.PlotCtrlList.Any(p => p.PlotType == m_lastSelectedChild.PlotType) == true)
                            {
                                this.m_lastSelectedChild.IsSelected = true;
                                this.SetPlotControlViewModelSelected(this.m_lastSelectedChild);
                                isChildVisibleChanged = true;
                            }
                        }

                        if (IsMultipleExperimentMode == true && m_lastMEASelectedChild != null && m_lastMEASelectedChild.IsVisible == true
                            && m_lastMEASelectedChild.PlotType != child.PlotType)
                        {
                            if (this.PlotCtrlList.Any(p => p.PlotType == m_lastMEASelectedChild.PlotType) == true)
                            {
                                this.m_lastMEASelectedChild.IsSelected = true;
                                this.SetPlotControlViewModelSelected(this.m_lastMEASelectedChild);
                                isChildVisibleChanged = true;
                            }
                        }

                        if (isChildVisibleChanged == false)
                        {
                            foreach (PlotsChildControlViewModel item in this.PlotCtrlList)
                            {
                                if ((item != child) && (item.IsVisible == true))
                                {
                                    item.IsSelected = true;
                                    this.SetPlotControlViewModelSelected(item);
                                    isChildVisibleChanged = true;
                                    CheckChildHeight();
                                    CheckChildWidth();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Hiding a child that is not SelectedChild keeps the current selection,
                        // unless no child is selected at all.
                        if (this.PlotCtrlList.Any(p => p.IsSelected) == true)
                        {
                            isChildVisibleChanged = true;
                        }
                    }

                    if (isChildVisibleChanged == false)
                    {
                        this.SelectedChild = null;
                    }
                }

                // Recomputes the arrangement and publishes the new mode under Key, unless the
                // visibility change came from a plot view model.
                if (this.m_isSetFromPlotVM == false && !m_isRetrivingPlotLocationData)
                {
                    SetCurrentArrangeMode();

                    if (m_eventAggregator != null)
                        m_eventAggregator.GetEvent<TotalPlotVisibilityChangeEvent>()
                            .Publish(new KeyValuePair<string, PlotArrangementMode>(Key, CurrentArrangeMode));
                }

                // Publishes the child's visibility so the plot toggle buttons follow it. The
                // return keeps IsVisible changes from reaching the location save at the end of
                // this handler.
                if(!m_isRetrivingPlotLocationData)
                    UpdatePlotButtonStatus(child, false);
                return;
            }

            // Publishes the floating-mode event while any child is changed, even when this child's
            // own flag has just become false.
            if (e.PropertyName.ToString() == "IsChanged")
            {
                var tmpResult = this.PlotCtrlList.Any(p => p.IsChanged == true);
                if (tmpResult == true && m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<ModeChangeToFloatingModeEventChanged>().Publish(
                            new KeyValuePair<string, bool>(Key, true));
                }
            }

            // Drag-to-swap runs only in automatic arrangement modes. The candidates are visible
            // children, limited to the dragged child's plot type in multiple-experiment mode.
            // swapIndex counts every list entry, including skipped ones, so target and swaptarget
            // index PlotCtrlList directly. The dragged item is tested against its pre-drag
            // rectangle, and every other item against its current geometry.
            if (e.PropertyName.ToString() == "IsSwapping")
            {
                if (child.IsSwapping == true && CurrentArrangeMode != PlotArrangementMode.Mode_Manual_Default &&
                                                CurrentArrangeMode != PlotArrangementMode.Mode_Manual_Cascade)
                {
                    ArrangeModePosition ArrangeModePos = new ArrangeModePosition();
                    bool isInSwapRangeY = false;
                    bool isInSwapRangeX = false;
                    bool noSwapTarget = true;

                    double TopVal;
                    double LeftVal;
                    double HeightVal;
                    double WidthVal;
                    double bottomEdge;
                    double rightEdge;
                    int target = 0;
                    int swaptarget = 0;
                    int swapIndex = 0;
                    foreach (PlotsChildControlViewModel item in PlotCtrlList)
                    {
                        if (IsMultipleExperimentMode == false || (IsMultipleExperimentMode == true && item.PlotType == child.PlotType))
                        {
                            if (item.IsVisible == true)
                            {

                                if (item.IsSwapping == true)
                                {
                                    swaptarget = swapIndex;
                                    TopVal = PlotTopValueBeforeSwap;
                                    LeftVal = PlotLeftValueBeforeSwap;
                                    HeightVal = PlotHeightValueBeforeSwap;
                                    WidthVal = PlotWidthValueBeforeSwap;
                                }
                                else
                                {
                                    TopVal = item.Top;
                                    LeftVal = item.Left;
                                    HeightVal = item.Height;
                                    WidthVal = item.Width;
                                }

                                bottomEdge = TopVal + HeightVal;
                                rightEdge = LeftVal + WidthVal;
                                bottomEdge = TopVal + HeightVal;
                                rightEdge = LeftVal + WidthVal;

                                // A point counts as inside this item only when it lies strictly
                                // within its top/left bounds plus height/width.
                                if (TopVal < child.SwapYpositionPoint && child.SwapYpositionPoint < bottomEdge && LeftVal < child.SwapXpositionPoint && child.SwapXpositionPoint < rightEdge)
                                {
                                    // The drop point is compared against the item's height and
                                    // width, not against an offset from its top or left. For
                                    // example, with HeightVal 200 a point of 100 passes (100 ≤
                                    // 160) and 180 fails, while 250 takes the first branch, where
                                    // 200 − 250 = −50 ≤ 160 passes.
                                    if (child.SwapYpositionPoint >= HeightVal)
                                    {
                                        isInSwapRangeY = (HeightVal - child.SwapYpositionPoint <= 0.8 * HeightVal) ? true : false;
                                    }
                                    else
                                    {
                                        isInSwapRangeY = (child.SwapYpositionPoint <= 0.8 * HeightVal) ? true : false;
                                    }

                                    if (child.SwapXpositionPoint >= WidthVal)
                                    {
                                        isInSwapRangeX = (WidthVal - child.SwapXpositionPoint <= 0.8 * WidthVal) ? true : false;
                                    }
                                    else
                                    {
                                        isInSwapRangeX = (child.SwapXpositionPoint <= 0.8 * WidthVal) ? true : false;
                                    }
                                    // When both tests pass the item becomes the target. A later
                                    // match in list order overwrites an earlier one, so the last
                                    // match wins.
                                    if (isInSwapRangeY == true)
                                    {
                                        if (isInSwapRangeX == true)
                                        {
                                            noSwapTarget = false;
                                            target = swapIndex;
                                        }
                                    }
                                }
                            }
                        }
                        swapIndex++;
                    }
                    // The dragged child snaps back to its pre-drag top and left when there is no
                    // target, when the target is itself, or when it is maximized. Otherwise the
                    // dragged child takes the target's rectangle and the target takes the dragged
                    // child's pre-drag rectangle.
                    if (noSwapTarget == true || target == swaptarget || child.IsMaximized == true)
                    {
                        PlotCtrlList[swaptarget].Top = this.PlotTopValueBeforeSwap;
                        PlotCtrlList[swaptarget].Left = this.PlotLeftValueBeforeSwap;
                    }
                    else
                    {
                        if (target != swaptarget)
                        {
                            PlotCtrlList[swaptarget].Top = PlotCtrlList[target].Top;
                            PlotCtrlList[swaptarget].Left = PlotCtrlList[target].Left;
                            PlotCtrlList[swaptarget].Height = PlotCtrlList[target].Height;
                            PlotCtrlList[swaptarget].Width = PlotCtrlList[target].Width;
                            PlotCtrlList[target].Top = this.PlotTopValueBeforeSwap;
                            PlotCtrlList[target].Left = this.PlotLeftValueBeforeSwap;
                            PlotCtrlList[target].Height = this.PlotHeightValueBeforeSwap;
                            PlotCtrlList[target].Width = this.PlotWidthValueBeforeSwap;
                        }
                    }
                    // Clears the swap flag so the next drag starts fresh.
                    child.IsSwapping = false;
                }
            }

            // Geometry and selection changes are saved; selection changes handled in the first
            // block also arrive here.
            if (e.PropertyName == "Height" || e.PropertyName == "Width" || e.PropertyName == "Top" || e.PropertyName == "Left" || e.PropertyName == "IsSelected")
            {
                SavePlotWindowLocationData(child);
            }
        }

        /// <summary>
        /// Publishes the arrange mode and the child under Key in single-experiment mode, and under
        /// the child's plate index in multiple-experiment Experiment mode. Other
        /// multiple-experiment modes publish nothing, but the undo/redo manager is still marked
        /// changed. Nothing happens while m_isPostUpdating is set, when there are no children, or
        /// when there is no event aggregator.
        /// </summary>
        public void SavePlotWindowLocationData(PlotsChildControlViewModel child)
        {
            if (m_eventAggregator != null && PlotCtrlList != null && PlotCtrlList.Count > 0 && !m_isPostUpdating)
            {
                PlotWindowLocationData locationData = new PlotWindowLocationData();

                locationData.ArrangeMode = CurrentArrangeMode;
                locationData.child = child;

                if (!IsMultipleExperimentMode)
                    m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Publish(
                        new KeyValuePair<string, PlotWindowLocationData>(Key, locationData));
                else if (IsMultipleExperimentMode == true && AnalysisMode == AnalysisMode.Experiment)
                    m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Publish(
                        new KeyValuePair<string, PlotWindowLocationData>(child.PlateIndex.ToString(), locationData));

                if (m_experimentService != null)
                {
                    // Undo Redo 
                    m_experimentService.GetUndoRedoManager(Key, "AnalysisSettings").IsChanged = true;
                }
            }
        }

        /// <summary>
        /// In multiple-experiment mode the stored selected plot type is made visible first. Each
        /// child then reads its chart setting by plot type and plate index: its own plate in
        /// multiple-experiment mode, the area's plate otherwise. Settings still at Mode0 are
        /// skipped. Positions are applied once at the end, and the flag set here keeps
        /// Child_PropertyChanged from saving or re-arranging during the restore.
        /// </summary>
        public void RetrievePlotWindowLocationData()
        {
            this.m_isRetrivingPlotLocationData = true;

            if (IsMultipleExperimentMode)
                SetPlotsVisibility(new PlotsSelectionData()
                {
                    IsEnabled = true,
                    SelectedPlots = m_multiPlateRunScreenSetModel.AnalysisModel.SelectedPlotType
                });

            ChartSetting chartSetting;

            ChartSettingKey chartKey = ChartSettingKey.None;
            // Keeps the starting mode so that a change can be published after the loop.
            PlotArrangementMode ArrangeModeTemp = CurrentArrangeMode;

            foreach (PlotsChildControlViewModel child in this.PlotCtrlList)
            {
                // Plot types without a mapping give default(ChartSettingKey).
                chartKey = ConvertPlotToChartKey(child.PlotType);

                if (IsMultipleExperimentMode)
                    chartSetting = m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings[chartKey, child.PlateIndex];
                else
                    chartSetting = m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings[chartKey, PlateIndex];

                // Every non-Mode0 setting overwrites CurrentArrangeMode, so the last such child in
                // list order decides the final mode.
                if (chartSetting.PlotLocationSetting.ArrangeMode != PlotArrangementMode.Mode0)
                {
                    if (CurrentArrangeMode != chartSetting.PlotLocationSetting.ArrangeMode)
                    {
                        CurrentArrangeMode = chartSetting.PlotLocationSetting.ArrangeMode;
                    }


                    // The mode tested here may have been set by this child or by an earlier one.
                    // Stored geometry is applied only in manual-default mode; the other modes are
                    // laid out by SetChildPosition.
                    if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Default)
                    {
                        child.Height = chartSetting.PlotLocationSetting.Height;
                        child.Width = chartSetting.PlotLocationSetting.Width;
                        child.Top = chartSetting.PlotLocationSetting.Top;
                        child.Left = chartSetting.PlotLocationSetting.Left;
                    }

                    child.IsVisible = chartSetting.PlotLocationSetting.IsVisible;
                    child.IsMaximized = chartSetting.PlotLocationSetting.IsMaximized;

                    UpdatePlotButtonStatus(child, true);


                    // Selection is restored after visibility, because only a visible child can
                    // become SelectedChild in Child_PropertyChanged.
                    child.IsSelected = chartSetting.PlotLocationSetting.IsSelected;

                }
            }

            SetChildPosition(CurrentArrangeMode);

            if (ArrangeModeTemp != CurrentArrangeMode && m_eventAggregator != null)
                m_eventAggregator.GetEvent<TotalPlotVisibilityChangeEvent>()
                    .Publish(new KeyValuePair<string, PlotArrangementMode>(Key, CurrentArrangeMode));

            this.m_isRetrivingPlotLocationData = false;
        }

        /// <summary>
        /// Publishes the child's plot type and visibility under Key, so the matching plot button
        /// shows as enabled or disabled.
        /// </summary>
        private void UpdatePlotButtonStatus(PlotsChildControlViewModel child, bool isFromRetrievingData)
        {
            PlotsSelectionData eventPublishData = new PlotsSelectionData();

            eventPublishData.IsEnabled = child.IsVisible;
            eventPublishData.SelectedPlots = child.PlotType;
            if (m_eventAggregator != null)
                m_eventAggregator.GetEvent<UpdatePlotButtonStatusChanged>().Publish(new KeyValuePair<string, PlotsSelectionData>(Key, eventPublishData));
        }

        /// <summary>
        /// Maps each plot type to one chart setting key. Any other value, such as Plots.None, gives
        /// default(ChartSettingKey).
        /// </summary>
        private ChartSettingKey ConvertPlotToChartKey(Plots plotType)
        {
            switch (plotType)
            {
                // amplification plot
                case Plots.AmpPlots:
                    return ChartSettingKey.AmplificationPlot;

                // standard curve
                case Plots.StandardCurve:
                    return ChartSettingKey.StandardCurve;

                // melt (derivative) curve
                case Plots.Melt_DerivativeCurve:
                    return ChartSettingKey.MeltCurve;

                // melt difference plots
                case Plots.Melt_DifferencePlots:
                    return ChartSettingKey.DifferencePlot;

                // relative quantity
                case Plots.RelativeQuantity:
                    return ChartSettingKey.RelativeChart;

                // allele determination
                case Plots.AlleleDetermination:
                    return ChartSettingKey.DualScatterPlot;

                // population distribution
                case Plots.PopulationDistribution:
                    return ChartSettingKey.PopulationDitributionChart;

                // HRM
                case Plots.HRM:
                    return ChartSettingKey.ZygosityChart;
            }

            return default(ChartSettingKey);
        }

        /// <summary>
        /// Raises ResetGraphNotification with true, but only when it has subscribers.
        /// </summary>
        public void OnResetGraphNotification()
        {
            if (ResetGraphNotification != null)
                ResetGraphNotification(this, new Infrastructure.EventArgs<bool>(true));
        }

        /// <summary>
        /// Forwards an image received from a plot to AddToPowerPoint.
        /// </summary>
        public void ReceiveImage(System.Drawing.Image image)
        {
            this.AddToPowerPoint(image);
        }

        /// <summary>
        /// Stamps each image with the running index before sending it; a legend does not advance
        /// the index. For example, plot, legend, plot get indexes 0, 1, 1, so a legend shares its
        /// index with the next plot. Nothing is sent or counted when there is no service.
        /// </summary>
        private void AddToPowerPoint(ImageData data)
        {
            if (PowerPointService != null)
            {
                data.ImageIndex = m_plotCount;
                this.PowerPointService.SendToSlide(data);

                if (!data.IsLegend)
                    m_plotCount++;
            }
        }

        /// <summary>
        /// Resets the image list and m_isGenerated, then counts the visible children whose content
        /// has the given plot type and result data key. For each one it records the child's plot
        /// type name in m_imageList. The count is also kept in m_totalCount. For example, three
        /// visible plots of the type, two of them with the key, return 2.
        /// </summary>
        internal int GetTotalImages(Plots plotType, string key)
        {
            if (this.m_imageList.Count > 0)
                this.m_imageList.Clear();

            this.m_isGenerated = false;
            int count = 0;

            if (this.PlotCtrlList.Count > 0)
            {                
                foreach (PlotsChildControlViewModel child in this.PlotCtrlList)
                {
                    PlotsControlViewModelBase plotVM = child.Content as PlotsControlViewModelBase;

                    if (plotVM != null && child.IsVisible && plotVM.PlotType == plotType && plotVM.ResultDataKey == key)
                    {
                        count++;
                        m_imageList.Add(child.PlotType.ToString());
                    }
                }
            }
            m_totalCount = count;
            return count;
        }
    }
}
