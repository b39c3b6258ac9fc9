/*
 * Code-behind for the main experiment view. It hands the ViewModel callbacks for dialogs, message
 * boxes, region loading, note focus and the triangle pointer. It places an animated triangle that
 * marks the selected navigation section, and fills its content controls on demand with views
 * fetched by region name from AutoPopulateExportedViewsBehavior. Setting ViewModel attaches these
 * callbacks and event handlers, and the UnsubscribeEventAggregatorEvents handler registered in the
 * EventAggregator setter detaches them and empties the content controls. DataContext changes
 * record m_lastViewModel so that handler's key filter still matches after the DataContext is gone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.NewExperiment.Views;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Expression.Interactivity.Core;

namespace Agilent.AriaMx.Module.MainExperiment
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "MainBodyRegion")]
    public partial class MainBody : UserControl
    {
        /// <summary>
        /// Injected storage handed on to the experiments selection dialog when it opens.
        /// </summary>
        [Import]
        public Agilent.AriaMx.Storage.IStorage StorageManager { set; get; }

        /// <summary>
        /// The aggregator is also handed to the experiments selection dialog; each assignment makes
        /// a fresh teardown subscription and overwrites the stored token.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator
        {
            get
            {
                return m_eventAggregator;
            }
            set
            {

                m_eventAggregator = value;

                // Subscribed with keepSubscriberReferenceAlive true, so the aggregator holds this
                // view until the handler unsubscribes itself. The filter passes only the teardown
                // event whose key matches this view's ViewModel.Key, or the last one it had.
                m_unsubscribeEventAggregatorsToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                .Subscribe(n =>
                {
                    // ViewModel is null once the DataContext is no longer a MainBodyViewModel;
                    // then only the content controls below are cleared.
                    if (ViewModel != null)
                    {
                        // Nulling every callback removes the view model's references back into
                        // this view.
                        ViewModel.OpenExperimentsSelectionDialogFunc = null;
                        ViewModel.ShowMessageBoxFunc = null;
                        ViewModel.ShowErrorMessageAction = null;
                        ViewModel.LoadRegionComponent = null;
                        ViewModel.RevertFocusToExperimentNotes = null;
                        ViewModel.UpdateTrianglePointerState = null;
                        // Detaches from the current ViewModel only, the same object whose events
                        // the ViewModel setter attached.
                        ViewModel.Experiments.CollectionChanged -= Experiments_CollectionChanged;
                        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    }
                    // Dropping the hosted region views lets them be released along with this view.
                    plateSetupContentControl.Content = null;
                    thermalProfileSetupContentControl.Content = null;
                    plateRunContentControl.Content = null;
                    analysisContentControl.Content = null;
                    generateReportContentControl.Content = null;
                    exportDataContentControl.Content = null;

                    // The handler unsubscribes itself with the saved token, which ends the strong
                    // reference kept by the aggregator.
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                        .Unsubscribe(m_unsubscribeEventAggregatorsToken);
                    m_unsubscribeEventAggregatorsToken = null;

                },
                ThreadOption.PublisherThread,
                true,
                n =>
                {
                    // Falls back to the view model cached in UserControl_DataContextChanged when
                    // DataContext no longer yields one.
                    var vm = ViewModel ?? m_lastViewModel;
                    return vm != null && n == vm.Key;
                });
            }
        }
        /// <summary>
        /// Single-experiment layout: pathGrid and ResultHeader sit 85 down; stops are 30 apart
        /// inside a section and 126 apart between sections.
        /// </summary>
        private const double TRIANGLE_EXP__INITIAL_OFFSET = 85;
        private const double TRIANGLE_EXP__INTRA_SECTION_DIFFERENCE = 30;
        private const double TRIANGLE_EXP__INTER_SECTION_DIFFERENCE = 126;

        /// <summary>
        /// Used in multiple-experiments mode while expandDockPanel is visible; the per-experiment
        /// height factor makes the pointer move down as experiments are added.
        /// </summary>
        private const double TRIANGLE_EXP_MEA__EXPERIMENT_HEIGHT_FACTOR = 20;
        private const double TRIANGLE_EXP_MEA__INTRA_SECTION_DIFFERENCE = 23;
        private const double TRIANGLE_EXP_MEA__INTER_SECTION_DIFFERENCE = 122;
        private const double TRIANGLE_EXP_MEA__MARGIN_FACTOR = 140;

        /// <summary>
        /// Used in multiple-experiments mode while expandDockPanel is hidden; pathGrid is then
        /// anchored to the bottom with a 150 margin.
        /// </summary>
        private const double TRIANGLE_COL_MEA__EXPERIMENT_HEIGHT_FACTOR = 0;
        private const double TRIANGLE_COL_MEA__INTRA_SECTION_DIFFERENCE = 0;
        private const double TRIANGLE_COL_MEA__INTER_SECTION_DIFFERENCE = 50;
        private const double TRIANGLE_COL_MEA__MARGIN_FACTOR = 150;


        private IEventAggregator m_eventAggregator;
        private SubscriptionToken m_unsubscribeEventAggregatorsToken;
        /// <summary>
        /// Last non-null view model seen in UserControl_DataContextChanged, kept for the teardown
        /// filter.
        /// </summary>
        private MainBodyViewModel m_lastViewModel;

        /// <summary>
        /// Fixed en-US culture so the timestamp written into notes has the same format whatever the
        /// user's culture is.
        /// </summary>
        private CultureInfo m_noteCultureInfo = new CultureInfo("en-US");

        public MainBody()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it sets properties on the named radio
            // buttons that InitializeComponent creates.
            InitializeGroupName();
        }

        /// <summary>
        /// The getter returns null when DataContext is not a MainBodyViewModel. The setter stores
        /// the model as DataContext and then registers this view's methods as its callbacks and
        /// event handlers.
        /// </summary>
        [Import]
        public MainBodyViewModel ViewModel
        {
            get { return DataContext as MainBodyViewModel; }
            set
            {
                DataContext = value;
                value.OpenExperimentsSelectionDialogFunc = OpenExperimentsSelectionDialog;
                value.ShowMessageBoxFunc = this.ShowMessageBox;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.LoadRegionComponent = LoadRegionComponent;
                value.RevertFocusToExperimentNotes = SetFocusToExperimentNote;
                value.UpdateTrianglePointerState = MoveTriangleToSelectedSection;
                value.Experiments.CollectionChanged += Experiments_CollectionChanged;
                value.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// WPF treats radio buttons that share a GroupName under one visual root as a single group.
        /// Adding SelectedExperimentKey to each group name keeps the several non-shared instances
        /// of this view from unchecking one another.
        /// </summary>
        private void InitializeGroupName()
        {
            var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            var group = string.Format("ContentGroup_{0}", experimentService.SelectedExperimentKey);
            plateSetupRadioButton.GroupName = group;
            thermalProfileRadioButton.GroupName = group;
            runStatusRadioButton.GroupName = group;
            rawDataPlotsRadioButton.GroupName = group;
            setAnalysisCriteriaRadioButton.GroupName = group;
            graphicalDisplaysRadioButton.GroupName = group;
            generateReportRadioButton.GroupName = group;
            exportDataRadioButton.GroupName = group;

            group = string.Format("HeaderGroup_{0}", experimentService.SelectedExperimentKey);
            setupRadioButton.GroupName = group;
            runRadioButton.GroupName = group;
            analysisRadioButton.GroupName = group;
            resultsRadioButton.GroupName = group;

            group = string.Format("HeaderGroup1_{0}", experimentService.SelectedExperimentKey);
            setup1RadioButton.GroupName = group;
            analysis1RadioButton.GroupName = group;
            results1RadioButton.GroupName = group;

            group = string.Format("CollapsedContentGroup_{0}", experimentService.SelectedExperimentKey);
            collapsedPlateSetupRadioButton.GroupName = group;
            collapsedThermalProfileRadioButton.GroupName = group;
            collapsedSetAnalysisCriteriaRadioButton.GroupName = group;
            collapsedGraphicalDisplaysRadioButton.GroupName = group;
            collapsedGenerateReportRadioButton.GroupName = group;
            collapsedExportDataRadioButton.GroupName = group;

            group = string.Format("CollapsedContentGroup1_{0}", experimentService.SelectedExperimentKey);
            collapsed1PlateSetupRadioButton.GroupName = group;
            collapsed1ThermalProfileRadioButton.GroupName = group;
            collapsed1RunStatusRadioButton.GroupName = group;
            collapsed1RawDataPlotsRadioButton.GroupName = group;
            collapsed1SetAnalysisCriteriaRadioButton.GroupName = group;
            collapsed1GraphicalDisplaysRadioButton.GroupName = group;
            collapsed1GenerateReportRadioButton.GroupName = group;
            collapsed1ExportDataRadioButton.GroupName = group;

            // Starts keyboard focus on the plate setup entry.
            plateSetupRadioButton.Focus();
        }

        /// <summary>
        /// Writes the key frame values that the NavTo storyboards animate toward, using the current
        /// mode and panel state. It then replays the selected section's storyboard so the triangle
        /// lands on the new stop.
        /// </summary>
        private void UpdateTriangleStopPositions()
        {
            if (ViewModel.IsMultipleExperimentsMode)
            {
                double experimentEntryHeightFactor;
                double intraSectionDifference;
                double interSectionDifference;
                double marginFactor;

                if (expandDockPanel.Visibility == Visibility.Visible)
                {
                    experimentEntryHeightFactor = TRIANGLE_EXP_MEA__EXPERIMENT_HEIGHT_FACTOR;
                    intraSectionDifference = TRIANGLE_EXP_MEA__INTRA_SECTION_DIFFERENCE;
                    interSectionDifference = TRIANGLE_EXP_MEA__INTER_SECTION_DIFFERENCE;
                    marginFactor = TRIANGLE_EXP_MEA__MARGIN_FACTOR;
                    pathGrid.VerticalAlignment = VerticalAlignment.Top;

                    // The experiment list height is at least 17: with 3 experiments it is max(3 *
                    // 20, 17) = 60, giving a top margin of 140 + 60 = 200; with none it is 17,
                    // giving 157.
                    var expHeight = System.Math.Max(ViewModel.Experiments.Count * experimentEntryHeightFactor, 17);
                    pathGrid.Margin = new Thickness(0, marginFactor + expHeight, 0, 0);
                }
                else
                {
                    experimentEntryHeightFactor = TRIANGLE_COL_MEA__EXPERIMENT_HEIGHT_FACTOR;
                    intraSectionDifference = TRIANGLE_COL_MEA__INTRA_SECTION_DIFFERENCE;
                    interSectionDifference = TRIANGLE_COL_MEA__INTER_SECTION_DIFFERENCE;
                    marginFactor = TRIANGLE_COL_MEA__MARGIN_FACTOR;
                    pathGrid.VerticalAlignment = VerticalAlignment.Bottom;
                    pathGrid.Margin = new Thickness(0, 0, 0, marginFactor);
                }
                // Worked stops when expanded (intra 23, inter 122): thermal 33, analysis criteria
                // 118, plots 145, report 244, export 270. When collapsed (0 and 50): thermal 10,
                // criteria 46, plots 50, report 100, export 103.
                NavToPlateSetupAnimFrame.Value = 5;
                NavToThermalProfileAnimFrame.Value = intraSectionDifference + 10;
                NavToSetAnalysisCriteriaAnimFrame.Value = (interSectionDifference - 4);
                NavToPlotsAnimFrame.Value = interSectionDifference + intraSectionDifference;
                NavToGenerateReportAnimFrame.Value = interSectionDifference * 2;
                NavToExportDataAnimFrame.Value = interSectionDifference * 2 + intraSectionDifference + 3;
            }
            else
            {
                // Fixed stops in pairs: 0/30, 126/156, 252/282, 378/408. Each pair is 30 apart and
                // each section starts 126 after the previous one.
                NavToPlateSetupAnimFrame.Value = 0;
                NavToThermalProfileAnimFrame.Value = TRIANGLE_EXP__INTRA_SECTION_DIFFERENCE;
                NavToRunStatusAnimFrame.Value = TRIANGLE_EXP__INTER_SECTION_DIFFERENCE;
                NavToRawDataPlotsAnimFrame.Value = 156;
                NavToSetAnalysisCriteriaAnimFrame.Value = 252;
                NavToPlotsAnimFrame.Value = 282;
                NavToGenerateReportAnimFrame.Value = 378;
                NavToExportDataAnimFrame.Value = 408;
                pathGrid.VerticalAlignment = VerticalAlignment.Top;
                pathGrid.Margin = new Thickness(0, TRIANGLE_EXP__INITIAL_OFFSET, 0, 0);
            }
            MoveTriangleToSelectedSection();
        }

        /// <summary>
        /// Has an effect only in multiple-experiments mode. It tests the Visibility property, not
        /// IsVisible, so the top-docked layout applies when the panel is hidden only because an
        /// ancestor is hidden.
        /// </summary>
        private void UpdateCollapseIconMargin()
        {
            if (ViewModel.IsMultipleExperimentsMode)
            {
                if (expandDockPanel.Visibility == Visibility.Visible)
                {
                    DockPanel.SetDock(CollapseDockPane, Dock.Top);
                    CollapseDockPane.VerticalAlignment = VerticalAlignment.Top;
                    PlateSetupHeader.Margin = new Thickness(0, 8, 0, 8);
                    AnalysisHeader.Margin = new Thickness(0, 60, 0, 0);
                    ResultHeader.Margin = new Thickness(0, TRIANGLE_EXP__INITIAL_OFFSET, 0, 0);
                }
                else
                {
                    DockPanel.SetDock(CollapseDockPane, Dock.Bottom);
                    CollapseDockPane.VerticalAlignment = VerticalAlignment.Bottom;
                    PlateSetupHeader.Margin = new Thickness(0, 0, 0, 10);
                    AnalysisHeader.Margin = new Thickness(0, 0, 0, 10);
                    ResultHeader.Margin = new Thickness(0, 0, 0, 10);
                }
            }
        }

        /// <summary>
        /// Checks the selection flags in a fixed order and starts the first matching storyboard;
        /// when no flag is set the triangle stays where it is. Begin(this) resolves the
        /// storyboard's target names against this control.
        /// </summary>
        private void MoveTriangleToSelectedSection()
        {
            if (ViewModel.IsPlateSetupSelected)
            {
                NavToPlateSetup.Storyboard.Begin(this);
            }
            else if (ViewModel.IsThermalProfileSelected)
            {
                NavToThermalProfile.Storyboard.Begin(this);
            }
            else if (ViewModel.IsAnalysisCriteriaSelected)
            {
                NavToSetAnalysisCriteria.Storyboard.Begin(this);
            }
            else if (ViewModel.IsAnalysisPlotsSelected)
            {
                NavToPlots.Storyboard.Begin(this);
            }
            else if (ViewModel.IsGenerateReportSelected)
            {
                NavToGenerateReport.Storyboard.Begin(this);
            }
            else if (ViewModel.IsExportDataSelected)
            {
                NavToExportData.Storyboard.Begin(this);
            }
        }

        /// <summary>
        /// When checked, rightPanelGrid goes behind (-10) and a visible collapsed left panel comes
        /// to the front (0); when unchecked the order is reversed. The collapsed panel's z-order
        /// changes only while it is visible.
        /// </summary>
        private void Check_Changed(Object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            if (tb.IsChecked == true)
            {
                Canvas.SetZIndex(rightPanelGrid, -10);
                if (LeftPanelCollapsed.Visibility == Visibility.Visible)
                {
                    Canvas.SetZIndex(LeftPanelCollapsed, 0);
                }
            }
            else
            {
                Canvas.SetZIndex(rightPanelGrid, 0);
                if (LeftPanelCollapsed.Visibility == Visibility.Visible)
                {
                    Canvas.SetZIndex(LeftPanelCollapsed, -10);
                }
            }
        }

        /// <summary>
        /// Ignores the toggle's own state: the z-order depends only on whether the plots section is
        /// selected.
        /// </summary>
        private void ExpandCollapsed_Changed(Object sender, RoutedEventArgs e)
        {
            //In Plots Screen try to hide the Expand left sideview.
            if (ViewModel.IsAnalysisPlotsSelected)
            {
                Canvas.SetZIndex(rightPanelGrid, -10);
                Canvas.SetZIndex(LeftPanelCollapsed, 0);
            }
            else
            {
                Canvas.SetZIndex(rightPanelGrid, 0);
                Canvas.SetZIndex(LeftPanelCollapsed, -10);
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For IsVisibleChanged, NewValue is always a boxed bool.
            ViewModel.IsViewVisible = (bool)e.NewValue;
        }

        /// <summary>
        /// Runs only on the change from closed to open. It picks the note source: in multiple mode,
        /// a read-only note comes from the selected plate and an editable one from the whole set;
        /// in single mode it comes from plate 0. A null source note keeps the previous
        /// ExperimentNote.
        /// </summary>
        private void ExperimentNoteButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsExperimentNoteOpen)
            {
                ViewModel.IsExperimentNoteOpen = true;
                if (ViewModel.MultiPlateRunScreenSetModel != null && ViewModel.MultiPlateRunScreenSetModel.PlateCount > 0)
                {
                    if (ViewModel.IsMultipleExperimentsMode)
                    {
                        if (ViewModel.IsExperimentNoteReadOnly)
                        {
                            if (ViewModel.SelectedPlateIndex >= 0)
                            {
                                ViewModel.ExperimentNote = ViewModel.MultiPlateRunScreenSetModel[ViewModel.SelectedPlateIndex].Note;
                            }
                        }
                        else
                        {
                            if (ViewModel.MultiPlateRunScreenSetModel.Note != null)
                            {
                                ViewModel.ExperimentNote = ViewModel.MultiPlateRunScreenSetModel.Note;
                            }
                        }
                    }
                    else
                    {
                        if (ViewModel.MultiPlateRunScreenSetModel[0].Note != null)
                        {
                            ViewModel.ExperimentNote = ViewModel.MultiPlateRunScreenSetModel[0].Note;
                        }
                    }
                }
                // Writing Text from code fires TextChanged like a user edit, so IsEditByUser is
                // set back to false on both paths below.
                experimentNoteExtTextBox.Text = ViewModel.ExperimentNote;

                // A read-only note is shown without a timestamp, focus or caret placement.
                if (ViewModel.IsExperimentNoteReadOnly)
                {
                    ViewModel.IsEditByUser = false;
                    return;
                }

                // A timestamp line ending in "\r" is added only while the box is under its line
                // limit, its text limit and the view model's entry limit.
                if ((experimentNoteExtTextBox.LineCount < experimentNoteExtTextBox.MaxLinesCount)
                    && (!experimentNoteExtTextBox.IsTextLimitReached) && (!ViewModel.IsEntryLimitReached))
                {
                    experimentNoteExtTextBox.Text += DateTime.Now.ToString(m_noteCultureInfo) + "\r";
                }
                ViewModel.IsEditByUser = false;
                experimentNoteExtTextBox.Focus();
                // Puts the caret after the appended timestamp, then lets the box re-check its
                // limits with the new text.
                experimentNoteExtTextBox.Select(experimentNoteExtTextBox.Text.Length, 0);
                experimentNoteExtTextBox.CheckForLimit();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing leaves the decision on saving the note to the view model.
            ViewModel.CheckAndPromptToSaveExperimentNote();
        }

        private void TxtNotes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change, including changes made from code, marks the note as user-edited and not
            // yet saved to the AMXD. The view model receives the current text as TextNote.
            ViewModel.IsEditByUser = true;
            ViewModel.IsExperimentNoteSaveIntoAMXD = false;
            ViewModel.TextNote = experimentNoteExtTextBox.Text;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When a view's z-index changes, the grid is invalidated and measured and arranged at
            // once with the current render size, so the newly top view is laid out right away.
            if (e.PropertyName == "ZIndexOfAnalysisView" || e.PropertyName == "ZIndexOfExportDataView")
            {
                renderGrid.InvalidateVisual();
                renderGrid.Measure(this.RenderSize);
                renderGrid.Arrange(new Rect(renderGrid.DesiredSize));
            }
            else if (e.PropertyName == "IsMultipleExperimentsMode")
            {
                // Stop positions depend on the mode, so they are recomputed when it flips.
                UpdateTriangleStopPositions();
            }
        }
        
        private void Experiments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // In expanded multiple mode the pointer margin depends on the experiment count, so any
            // add or remove recomputes it.
            UpdateTriangleStopPositions();
        }

        private void RenderGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps mainBodyGrid the same size as the rendered grid it tracks.
            mainBodyGrid.Width = renderGrid.ActualWidth;
            mainBodyGrid.Height = renderGrid.ActualHeight;
        }

        /// <summary>
        /// Syncs the hosted views to the new view model. Multiple mode drops the plate run view and
        /// single mode loads it if absent. With no run set, the analysis, report and export views
        /// are cleared. If plate 0 has instrument data they are loaded when absent; plates without
        /// data leave them untouched.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MainBodyViewModel viewModel = (sender as MainBody).DataContext as MainBodyViewModel;
            if (viewModel != null)
            {
                m_lastViewModel = viewModel;
                // The data context is current on each load or reload, so the cache is removed or created for the current multi-experiment mode.
                var autoPopulateViewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();

                if (viewModel.IsMultipleExperimentsMode)
                {
                    if (plateRunContentControl.Content != null)
                    {
                        plateRunContentControl.Content = null;
                    }
                }
                else
                {
                    if (plateRunContentControl.Content == null)
                    {
                        plateRunContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("PlateRunRegion");
                    }
                }

                var multiPlateRunScreenSetModel = viewModel.MultiPlateRunScreenSetModel;
                if (multiPlateRunScreenSetModel == null)
                {
                    if (analysisContentControl.Content != null)
                    {
                        analysisContentControl.Content = null;
                    }

                    if (generateReportContentControl.Content != null)
                    {
                        generateReportContentControl.Content = null;
                    }

                    if (exportDataContentControl.Content != null)
                    {
                        exportDataContentControl.Content = null;
                    }
                }
                else if (multiPlateRunScreenSetModel.PlateCount > 0 && multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData)
                {
                    if (analysisContentControl.Content == null)
                    {
                        analysisContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("AnalysisRegion");
                    }
                    if (generateReportContentControl.Content == null)
                    {
                        generateReportContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("GenerateReportRegion");
                    }
                    if (exportDataContentControl.Content == null)
                    {
                        exportDataContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("ExportDataRegion");
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal dialog over the main window with a copy of the current experiments. It
        /// returns the dialog's Experiments list when the result is true, and null on cancel or
        /// close.
        /// </summary>
        private List<ProjectItemData> OpenExperimentsSelectionDialog()
        {
            var dialog = new ExperimentsSelectionDialog();
            dialog.Owner = Application.Current.MainWindow;
            var experiments = ViewModel.Experiments.ToList();
            dialog.Experiments = experiments;
            dialog.StorageManager = StorageManager;
            dialog.EventAggregator = EventAggregator;
            var result = dialog.ShowDialog();
            return (result.HasValue && result.Value) ? dialog.Experiments : null;
        }

        /// <summary>
        /// The sender's Tag holds the plate name. Only the first plate with that name is checked;
        /// if it is filtered, the mouse-down is marked handled and goes no further.
        /// </summary>
        private void FrameworkElement_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            string strPlateName = (string)fe.Tag;

            //Multiple Exp. mode - allow other filter plates to be displayed
            for (int i = 0; i < ViewModel.MultiPlateRunScreenSetModel.PlateCount; i++)
            {
                if (ViewModel.MultiPlateRunScreenSetModel[i].Name == strPlateName)
                {
                    if (ViewModel.MultiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        e.Handled = true;
                        return;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Stops are recomputed on every visibility change, and header margins only when the panel
        /// becomes hidden.
        /// </summary>
        private void ExpandDockPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateTriangleStopPositions();
            if (((bool)e.NewValue) == false)
            {
                UpdateCollapseIconMargin();
            }
        }

        /// <summary>
        /// Registered as the view model's RevertFocusToExperimentNotes callback.
        /// </summary>
        private void SetFocusToExperimentNote()
        {
            experimentNoteExtTextBox.Focus();
        }
        /// <summary>
        /// Loads a region's view on demand; a false loadComponent and any unlisted region name do
        /// nothing. Only the analysis branch goes through Dispatcher.Invoke, which runs
        /// synchronously on the UI thread. The other branches set the content controls directly, so
        /// they need the caller to be on that thread. Loading GenerateReportRegion also loads the
        /// export view.
        /// </summary>
        private void LoadRegionComponent(string regionName, bool loadComponent)
        {
            var autoPopulateViewsBehavior = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>();

            if (regionName == "AnalysisRegion")
            {
                if (loadComponent)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (analysisContentControl.Content == null)
                        {
                            analysisContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("AnalysisRegion");
                        }
                    }));
                }
            }
            else if (regionName == "GenerateReportRegion")
            {
                if (loadComponent)
                {
                    if (generateReportContentControl.Content == null)
                    {
                        generateReportContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("GenerateReportRegion");
                    }
                    if (exportDataContentControl.Content == null)
                    {
                        exportDataContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("ExportDataRegion");
                    }
                }
            }
            else if (regionName == "PlateRunRegion")
            {
                if (loadComponent)
                {
                    if (plateRunContentControl.Content == null)
                    {
                        plateRunContentControl.Content = autoPopulateViewsBehavior.GetRegisteredView("PlateRunRegion");
                    }
                }
            }
        }
    }
}
