/*
 * Drives a run-data plots page. It ties a plate grid view model and a read-only mini thermal
 * profile to the current run screen model, keeps track of the selected thermal-profile data marker
 * (segment, element index and element type), and hands that marker's x-range to the grid so the
 * raw data plots are drawn for it. PostUpdateForNewMultiPlateRunScreenSetModel is the entry point.
 * It first detaches every handler from the previous model, then rebuilds the filter panel info and
 * hooks the filter, raw-data-plots and protocol change events. Raw-data marker changes are applied
 * on a reused BackgroundWorker that keeps only the latest pending change. Event-aggregator
 * subscriptions, each filtered by Key, carry filter button states, print and image requests, a
 * two-second popup timer and, in compliance mode, the read-only state.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.PlateRun;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System.Collections.Generic;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.PlateRun;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using System.Timers;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// With a NonShared creation policy, MEF builds a new instance for each import, so every field
    /// below is per-page state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RawDataPlotsViewModel : QPCRViewModelBase
    {
        private string m_selectedQuadrantString;
        private bool m_is384WellsBlockType;
        /// <summary>
        /// Created on the first raw-data change and kept for every later one.
        /// </summary>
        private BackgroundWorker m_rawDataPlotsChangedWorker;
        /// <summary>
        /// Holds only the newest change that arrived while the worker was busy. It is cleared when
        /// that change is started and when the handlers are detached.
        /// </summary>
        private RawDataPlotsModelChangedEventArgs m_pendingRawDataPlotsChangedArgs;

        /// <summary>
        /// Created once, on the first reload that has a run screen model. Later reloads only
        /// refresh its filter panel, model, plate index and marker.
        /// </summary>
        private PlateSetupGridViewModel m_plateGridViewModel;
        private ThermalProfileControlViewModel m_miniThermalProfileViewModel;
        /// <summary>
        /// The currently selected segment and element. It is null until a marker is set and goes
        /// back to null in UnsubscribeEvents, so the next UpdateSelectedRawDataMarker call treats
        /// any selection as new.
        /// </summary>
        private MiniThermalProfileDataMarker m_selectedThermalProfileDataMarker;

        /// <summary>
        /// Rebuilt on each reload. The same instance is handed to the grid and to the selected
        /// plots model, so filter changes applied here reach both.
        /// </summary>
        private FilterPanelInfo m_filterPanelInfo;
        private SelectedRawDataDetailsPlotModel m_selectedRawDataPlotsModel;
        private TargetStatus m_wellFilterStatus;
        private TargetStatus m_targetFilterStatus;
        private string m_displayTargetTitleLabel;
        private bool m_isCustomizeTargetColor;
        private bool m_isExperimentReadonly;
        private bool m_targetFilterPanelStayOpen;

        /// <summary>
        /// One-shot two-second timer that closes the target filter popup. It exists only between a
        /// stay-open request and its expiry or cancellation.
        /// </summary>
        private System.Timers.Timer m_timer;
        /// <summary>
        /// Each token is set to null after it is unsubscribed, so UnsubscribeEventAggregatorEvents
        /// skips tokens that were already released or never created.
        /// </summary>
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_updateWellFilterButtonImageToken;
        private SubscriptionToken m_postUpdatePropertyValueToken;
        private SubscriptionToken m_updateTargetFilterButtonImageToken;
        private SubscriptionToken m_getPlotImageEvent;
        private SubscriptionToken m_updateConvertedExperimentToken;
        private SubscriptionToken m_updateImportedPlateSetupToken;
        private SubscriptionToken m_setTargetPopupStayOpenEventToken;
        private SubscriptionToken m_experimentReadOnlyStateChangedToken;
        private SubscriptionToken m_getPrintDataToken;
        private SubscriptionToken m_updateAnalysisSettingToken;

        /// <summary>
        /// These three model references are kept only so that UnsubscribeEvents can remove the
        /// handlers from the same instances they were added to.
        /// </summary>
        private FilterModel m_filterModel;
        private IThermalProfileProtocolModel m_thermalProfileProtocolModel;
        private RawDataPlotsModel m_rawDataPlotsModel;
        /// <summary>
        /// Starts true. It becomes false for ContactTemperature protocols or when an
        /// analysis-setting event carries true.
        /// </summary>
        private bool m_isEnabledFilter = true;

        /// <summary>
        /// Stored here so it can be passed to a mini thermal profile that is created later.
        /// </summary>
        private Action<MouseWheelEventArgs> m_mouseWheelScrollAction;
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RawDataPlotsViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="service">The service.</param>
        /// <param name="container">The container.</param>
        /// <param name="powerPointService">PowerPoint Service</param>

        [ImportingConstructor]
        public RawDataPlotsViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerPointService): base(eventAggregator, service, container)
        {

        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the get current quandrant.
        /// </summary>
        /// <value>
        /// The get current quandrant.
        /// </value>
        public ICommand GetCurrentQuandrant
        {
            get;
            private set;
        }

        /// <summary>
        /// Invoked with true when a PostUpdatePropertyValue event for this Key arrives. If it is
        /// null, the event is ignored.
        /// </summary>
        public Action<bool> UpdateBorderWidth { get; set; }

        public Action<MouseWheelEventArgs> WheelScrollThermalProfileAction
        {
            get
            {
                return m_mouseWheelScrollAction;
            }
            set
            {
                m_mouseWheelScrollAction = value;
                // Forwards the action to the current mini profile.
                // PostUpdateForNewMultiPlateRunScreenSetModel copies the stored action to each new
                // mini profile, so it does not matter whether this is set before or after a
                // reload.
                if (m_miniThermalProfileViewModel != null)
                {
                    m_miniThermalProfileViewModel.WheelScrollThermalProfileAction = value;
                }
            }
        }
        /// <summary>
        /// Gets the model of the selected raw data plots.
        /// </summary>
        /// <value>
        /// The model of the selected raw data plots.
        /// </value>
        public SelectedRawDataDetailsPlotModel SelectedRawDataPlotsModel
        {
            get
            {
                return m_selectedRawDataPlotsModel;
            }
            private set
            {
                // A change notification is raised only when a different instance is assigned.
                if (m_selectedRawDataPlotsModel != value)
                {
                    m_selectedRawDataPlotsModel = value;
                    RaisePropertyChanged(() => SelectedRawDataPlotsModel);
                }
            }
        }

        public string SelectedQuadrantString
        {
            get
            {
                return m_selectedQuadrantString;
            }
            set
            {
                if (m_selectedQuadrantString != value)
                {
                    m_selectedQuadrantString = value;
                    RaisePropertyChanged(() => SelectedQuadrantString);
                }
            }
        }

        public FilterPanelInfo PlateRunFilterPanelInfo
        {
            get
            {
                return m_filterPanelInfo;
            }
            private set
            {
                // Unlike the other setters, this one raises no property change notification.
                if (m_filterPanelInfo != value)
                {
                    m_filterPanelInfo = value;
                }
            }
        }
        public PlateSetupGridViewModel PlateGridViewModel
        {
            get
            {
                return m_plateGridViewModel;
            }
            set
            {
                if (m_plateGridViewModel != value)
                {
                    m_plateGridViewModel = value;
                    RaisePropertyChanged(() => PlateGridViewModel);
                }
            }
        }

        public ThermalProfileControlViewModel MiniThermalProfileViewModel
        {
            get
            {
                return m_miniThermalProfileViewModel;
            }
            set
            {
                if (m_miniThermalProfileViewModel != value)
                {
                    m_miniThermalProfileViewModel = value;
                    RaisePropertyChanged(() => MiniThermalProfileViewModel);
                }
            }
        }

        /// <summary>
        /// True when the plate protocol has exactly 384 elements. It is set on each reload.
        /// </summary>
        public bool Is384WellsBlockType
        {
            get
            {
                return m_is384WellsBlockType;
            }
            set
            {
                if (m_is384WellsBlockType != value)
                {
                    m_is384WellsBlockType = value;
                    RaisePropertyChanged(() => Is384WellsBlockType);
                }
            }
        }

        public TargetStatus WellFilterStatus
        {
            get
            {
                return m_wellFilterStatus;
            }
            set
            {
                if (m_wellFilterStatus != value)
                {
                    m_wellFilterStatus = value;
                    RaisePropertyChanged(() => WellFilterStatus);
                }
            }
        }

        public TargetStatus TargetFilterStatus
        {
            get
            {
                return m_targetFilterStatus;
            }
            set
            {
                if (m_targetFilterStatus != value)
                {
                    m_targetFilterStatus = value;
                    RaisePropertyChanged(() => TargetFilterStatus);
                }
            }
        }

        public bool IsCustomizeTargetColor
        {
            get
            {
                return m_isCustomizeTargetColor;
            }
            set
            {
                if (m_isCustomizeTargetColor == value)
                {
                    return;
                }
                m_isCustomizeTargetColor = value;
                // In colour-edit mode the label is the localized EditColor text. Otherwise the
                // DisplayTargets text is formatted with ": " as its argument.
                DisplayTargetTitleLabel = value ? LocalizationManager.GetLocalizedString("EditColor") : String.Format(LocalizationManager.GetLocalizedString("DisplayTargets"), ": ");
                RaisePropertyChanged(() => IsCustomizeTargetColor);
                // Because of the early return above, the event is published only on a real change.
                // It carries this Key, the raw-data page and the new state.
                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<CustomizeTargetColorEvent>().Publish(new KeyValuePair<string, KeyValuePair<Pages, bool>>(Key, new KeyValuePair<Pages, bool>(Pages.RawDataPlotsPage, IsCustomizeTargetColor)));
                }
            }
        }

        public bool TargetFilterPanelStayOpen
        {
            get
            {
                return m_targetFilterPanelStayOpen;
            }
            set
            {
                if (m_targetFilterPanelStayOpen == value)
                {
                    return;
                }
                m_targetFilterPanelStayOpen = value;
                // Closing the panel also cancels any pending close timer. Opening it does not
                // start a timer; only the SetTargetPopupStayOpen handler does that.
                if (!value)
                {
                    DisposeTimer();
                }
                RaisePropertyChanged(() => TargetFilterPanelStayOpen);

            }
        }

        public string DisplayTargetTitleLabel
        {
            get
            {
                return m_displayTargetTitleLabel;
            }
            set
            {
                if (m_displayTargetTitleLabel == value)
                {
                    return;
                }
                m_displayTargetTitleLabel = value;
                RaisePropertyChanged(() => DisplayTargetTitleLabel);
            }
        }

        /// <summary>
        /// Called for a GetPlotImageEvent aimed at the raw-data page. If it is null, the request is
        /// ignored.
        /// </summary>
        public Action<ResultsModule> SendImage { get; set; }
        /// <summary>
        /// Called for a GetPrintDataEvent. The callback is not invoked when this is null or returns
        /// null.
        /// </summary>
        public Func<ReportPageData> GetDataForPrint { get; set; }

        /// <summary>
        /// Gets or sets the thermal profile factory.
        /// </summary>
        /// <value>
        /// The thermal profile factory.
        /// </value>
        [Import]
        public ThermalProfileFactory ThermalProfileFactory { get; set; }
        /// <summary>
        /// Updated only in compliance mode, from the compliance info the experiment container holds
        /// for this Key.
        /// </summary>
        public bool IsExperimentReadonly
        {
            get
            {
                return m_isExperimentReadonly;
            }
            set
            {
                if (m_isExperimentReadonly != value)
                {
                    m_isExperimentReadonly = value;
                    RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }
        public bool IsEnabledFilter
        {
            get { return m_isEnabledFilter; }
            set
            {
                if (m_isEnabledFilter == value)
                    return;

                m_isEnabledFilter = value;
                RaisePropertyChanged(() => IsEnabledFilter);
            }
        }
        #endregion

        #region private method

        /// <summary>
        /// Events the raw data plots model RawDataPlotsModel model changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RawDataPlotsModelChangedEventArgs" /> instance containing the event data.</param>
        private void RawDataPlotsSetupModel_RawDataPlotsModelChanged(object sender, RawDataPlotsModelChangedEventArgs e)
        {
            if (m_rawDataPlotsChangedWorker == null)
            {
                m_rawDataPlotsChangedWorker = new BackgroundWorker();
                // Cancellation must be enabled, or the CancelAsync call below throws
                // InvalidOperationException.
                m_rawDataPlotsChangedWorker.WorkerSupportsCancellation = true;
                m_rawDataPlotsChangedWorker.DoWork += rawDataPlotsChangedWorker_DoWork;
                m_rawDataPlotsChangedWorker.RunWorkerCompleted += rawDataPlotsChangedWorker_RunWorkerCompleted;
            }

            if (m_rawDataPlotsChangedWorker.IsBusy)
            {
                m_pendingRawDataPlotsChangedArgs = e;
                m_rawDataPlotsChangedWorker.CancelAsync();
            }
            else
            {
                // The worker is created once and reused. A change that arrives while it is busy
                // is kept as the pending change, replacing any older one. DoWork never checks
                // CancellationPending, so the running update still finishes, and the pending
                // segment selection is then run when the worker completes.
                m_rawDataPlotsChangedWorker.RunWorkerAsync(e);
            }
        }

        /// <summary>
        /// Runs when an update finishes. If a change arrived in the meantime, it is started now.
        /// Example: if changes B and C arrive while A is running, C replaces B as the pending
        /// change, so once A completes only C is applied.
        /// </summary>
        private void rawDataPlotsChangedWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var pendingArgs = m_pendingRawDataPlotsChangedArgs;
            // Re-checking IsBusy avoids calling RunWorkerAsync on a worker that is already
            // running, which would throw.
            if (pendingArgs != null && !m_rawDataPlotsChangedWorker.IsBusy)
            {
                m_pendingRawDataPlotsChangedArgs = null;
                m_rawDataPlotsChangedWorker.RunWorkerAsync(pendingArgs);
            }
        }

        /// <summary>
        /// Handles the DoWork event of the rawDataPlotsChangedWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void rawDataPlotsChangedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is always the RawDataPlotsModelChangedEventArgs that one of the two
            // RunWorkerAsync calls passed in.
            var changedArgs = e.Argument as RawDataPlotsModelChangedEventArgs;
            // This runs on the worker thread, not on the thread that raised the change.
            UpdateSelectedRawDataMarker(changedArgs.RawDataSegmentNumber, changedArgs.RawDataSegmentElementNumber, changedArgs.RawDataSelectedSegmentElementType);
        }

        /// <summary>
        /// Handles the ElementChanged event of the thermal profile protocol.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ElementChangedEventArgs"/> instance containing the event data.</param>
        private void ThermalProfileProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // Returns early when there is no marker, when the marker points at no segment (-1), or
            // when it lies past the protocol's segments. Example: marker segment 3 in a
            // three-segment protocol (indexes 0 to 2) returns here, which keeps the indexer below
            // in range.
            if (m_selectedThermalProfileDataMarker == null || m_selectedThermalProfileDataMarker.SegmentNumber == -1 || m_selectedThermalProfileDataMarker.SegmentNumber >= PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount)
                return;

            // Only segment-level changes are considered, and only for the segment the marker
            // points at (compared by reference).
            if (e is ItemChangedEventArgs<IThermalProfileProtocolSegment>)
            {
                var itemChangedEventArgs = e as ItemChangedEventArgs<IThermalProfileProtocolSegment>;
                if (itemChangedEventArgs != null && itemChangedEventArgs.Item == PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[m_selectedThermalProfileDataMarker.SegmentNumber])
                {
                    // For a plateau marker, only a change to the requested cycle count moves its
                    // x-range. Any other cause is ignored.
                    if (m_selectedThermalProfileDataMarker.SegmentElementType == SegmentElement.Plateau)
                    {
                        if (itemChangedEventArgs.CauseEventArgs is NumberOfCyclesRequestedChangedEventArgs)
                        {
                            double xStart = 0;
                            double xEnd = 0;
                            // GetXRange fills xStart and xEnd through ref. The grid gets the new
                            // marker range first, and then its plots are redrawn for the same
                            // segment and element.
                            MiniThermalProfileDataMarkerUtil.GetXRange(m_selectedThermalProfileDataMarker, PlateRunScreenSetModel.ThermalProfileSetupScreenModel, ref xStart,ref xEnd);
                            PlateGridViewModel.SetSelectedDataMarker(m_selectedThermalProfileDataMarker.SegmentElementType,xStart, xEnd);
                            PlateGridViewModel.UpdateRawDataPlots(m_selectedThermalProfileDataMarker.SegmentNumber, m_selectedThermalProfileDataMarker.SegmentElementIndex, m_selectedThermalProfileDataMarker.SegmentElementType);
                        }
                    }
                    else if (m_selectedThermalProfileDataMarker.SegmentElementType==SegmentElement.Plateau && itemChangedEventArgs.CauseEventArgs is ItemChangedEventArgs<IThermalProfileProtocolInterval> && ((ItemChangedEventArgs<IThermalProfileProtocolInterval>)itemChangedEventArgs.CauseEventArgs).CauseEventArgs.GetType().Equals(typeof(TemperatureInDegreesChangedEventArgs)))
                    {
                        double xStart = 0;
                        double xEnd = 0;
                        MiniThermalProfileDataMarkerUtil.GetXRange(m_selectedThermalProfileDataMarker, PlateRunScreenSetModel.ThermalProfileSetupScreenModel, ref xStart, ref xEnd);
                        if(PlateGridViewModel.RunDataMinX!=xStart || PlateGridViewModel.RunDataMaxX!=xEnd)
                        {
                            PlateGridViewModel.SetSelectedDataMarker(m_selectedThermalProfileDataMarker.SegmentElementType, xStart, xEnd);
                            PlateGridViewModel.UpdateRawDataPlots(m_selectedThermalProfileDataMarker.SegmentNumber, m_selectedThermalProfileDataMarker.SegmentElementIndex, m_selectedThermalProfileDataMarker.SegmentElementType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used extend <see cref="FilterModel"/> for changing informations about a well behavior
        /// </summary>
        /// <param name="e">The <see cref="FilterChangedEventArgs"/> instance containing the event data.</param>
        private void FilterModel_OnFilterChange(object sender, FilterChangedEventArgs e)
        {
            // Copies dye and well toggles from the analysis filter model into the panel info
            // shared with the grid. Any other filter type is ignored.
            if (e.FilterType == FilterType.Dye)
            {
                PlateRunFilterPanelInfo.SetDyeFilter(e.Filter, e.Enabled);
            }
            else if (e.FilterType == FilterType.Well)
            {
                PlateRunFilterPanelInfo.SetWellFilter(e.Filter, e.Enabled);
            }
        }

        /// <summary>
        /// Used to process the timer's after delay event
        /// </summary>
        /// <param name="source">Represents an asynchronous method invocation.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread unless a
            // SynchronizingObject is set, so these property sets run off the UI thread. Closing
            // the panel already disposes the timer when the value changes. The explicit
            // DisposeTimer call covers the case where the panel was already closed.
            TargetFilterPanelStayOpen = false;
            // If colour-edit mode was on, leaving it also publishes CustomizeTargetColorEvent.
            IsCustomizeTargetColor = false;
            DisposeTimer();
        }

        /// <summary>
        /// Posts the update for new MultiPlateRunScreenSetModel.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Handlers on the previous models are removed before new ones are added. This function
            // also runs again on converted-experiment and imported-plate events, and without this
            // step the handlers would be attached twice.
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            UnsubscribeEvents();
            // Filters are turned off for ContactTemperature protocols and left on when there is no
            // run screen model.
            IsEnabledFilter = !(PlateRunScreenSetModel != null && PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.ContactTemperature);
            // For multiple experiments the method stops after unsubscribing. No filter panel, grid
            // or marker is built.
            if (IsMultipleExperimentsType)
            {
                return;
            }

            // A fresh panel each reload. It starts with every dye and well-type filter of the
            // analysis filter model enabled, and each filter collection is walked as groups of
            // entries.
            PlateRunFilterPanelInfo = new FilterPanelInfo();
            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                foreach (var filterEntry in m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter)
                {
                    foreach (var filter in filterEntry)
                    {
                        PlateRunFilterPanelInfo.SetDyeFilter(filter, true);
                    }
                }

                foreach (var filterEntry in m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter)
                {
                    foreach (var filter in filterEntry)
                    {
                        PlateRunFilterPanelInfo.SetWellFilter(filter, true);
                    }
                }
                // Stored so that FilterModel_OnFilterChange can later be removed from this same
                // instance.
                m_filterModel = m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel;
                m_filterModel.FilterChanged += FilterModel_OnFilterChange;
            }

            // With no run screen model, only the filter panel is rebuilt. The grid, mini profile
            // and plots model keep whatever they held.
            if (PlateRunScreenSetModel == null)
            {
                return;
            }
            else
            {
                // This may be null. In that case no raw-data change handler is added and no
                // initial marker is chosen below.
                m_rawDataPlotsModel = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel;
                if (m_rawDataPlotsModel != null)
                {
                    m_rawDataPlotsModel.RawDataPlotsModelChanged += RawDataPlotsSetupModel_RawDataPlotsModelChanged;
                }
                m_thermalProfileProtocolModel = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol;
                // The protocol is used without a null check, so a run screen model that reaches
                // here must carry one.
                m_thermalProfileProtocolModel.ElementChanged += ThermalProfileProtocol_ElementChanged;
                Is384WellsBlockType = this.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount == 384;

                // The grid view model is created once and reused across reloads, so only its
                // filter panel, model, plate index and selected marker are refreshed afterwards.
                if (PlateGridViewModel == null)
                {
                    PlateGridViewModel = new PlateSetupGridViewModel(m_eventAggregator, m_experimentService, m_experimentContainer, ServiceLocator.Current.GetInstance<IPowerPoint>());
                    // The grid makes its wells again for the mode, with this filter panel.
                    PlateGridViewModel.PlateRunFilterPanel = this.PlateRunFilterPanelInfo;
                    PlateGridViewModel.OriginalWellDisplayMode = WellDisplayMode.RunData;
                    PlateGridViewModel.MajorScreen = MajorScreen.Run;
                    PlateGridViewModel.ShowErrorMessageAction = ShowErrorMessageAction;
                }
                // Resets the title to the plain DisplayTargets text, whatever the colour-edit
                // state is.
                DisplayTargetTitleLabel = LocalizationManager.GetLocalizedString("DisplayTargets") +": ";

                PlateGridViewModel.PlateRunFilterPanel = this.PlateRunFilterPanelInfo;
                // The grid takes this screen's model before its plate index, as the analysis
                // screen's grids do: it may still hold a project that the open has let go. Its
                // wells are made with the filter panel above. A grid that already holds it is not
                // loaded again here.
                if (PlateGridViewModel.MultiPlateRunScreenSetModel != m_multiPlateRunScreenSetModel)
                {
                    PlateGridViewModel.MultiPlateRunScreenSetModel = m_multiPlateRunScreenSetModel;
                }
                // Each reload shows the first plate.
                PlateGridViewModel.PlateIndex = 0;
                if (ThermalProfileFactory == null)
                {
                    ThermalProfileFactory = ServiceLocator.Current.GetInstance<ThermalProfileFactory>();
                }

                // A new mini profile is taken from the factory on every reload. The previous one
                // was cleaned up in UnsubscribeEvents.
                var miniThermalProfileViewModel = ThermalProfileFactory.GetThermalProfile(ThermalProfileType.PlateRun);
                this.MiniThermalProfileViewModel = miniThermalProfileViewModel;
                // Carries over the wheel action that was stored before this mini profile existed.
                this.MiniThermalProfileViewModel.WheelScrollThermalProfileAction = this.WheelScrollThermalProfileAction;
                this.MiniThermalProfileViewModel.ThermalProfileSetupScreenModel = PlateRunScreenSetModel.ThermalProfileSetupScreenModel;
                this.MiniThermalProfileViewModel.IsMiniMode = true;
                this.MiniThermalProfileViewModel.IsReadOnly = true;


                if (PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel != null)
                {
                    // This must come after the grid is assigned above, because choosing a marker
                    // pushes its range to PlateGridViewModel.
                    InitializeSelectedRawDataMarker();
                }

                SelectedRawDataPlotsModel = new SelectedRawDataDetailsPlotModel();
                // The cast requires the run screen model here to be a
                // SinglePlateRunScreenSetModel.
                SelectedRawDataPlotsModel.PlateRunScreenSetModel = (SinglePlateRunScreenSetModel)PlateRunScreenSetModel;
                SelectedRawDataPlotsModel.FilterData = PlateRunFilterPanelInfo;
                SelectedRawDataPlotsModel.Key = Key;

                // Reads the initial read-only state. Later changes arrive through
                // ExperimentReadOnlyStateChangedEvent.
                if (ApplicationConfigurations.InComplianceMode)
                {
                    UpdateExperimentReadonlyState();
                }

            }
        }

        /// <summary>
        /// Initializes the aggregate events.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Every subscription below filters on this view model's Key, so events for other open
            // experiments never reach it. Subscriptions passing true keep a strong reference to
            // their handlers until they are unsubscribed.
            base.InitializeAggregateEvents();

            m_updateWellFilterButtonImageToken = m_eventAggregator.GetEvent<UpdateWellFilterButtonImageEvent>().Subscribe(n =>
            {
                WellFilterStatus = n.Value;
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_updateTargetFilterButtonImageToken = m_eventAggregator.GetEvent<UpdateTargetFilterButtonImageEvent>().Subscribe(n =>
            {
                TargetFilterStatus = n.Value;
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_postUpdatePropertyValueToken = m_eventAggregator.GetEvent<PostUpdatePropertyValue>().Subscribe(n =>
            {
                if (UpdateBorderWidth != null)
                {
                    UpdateBorderWidth.Invoke(true);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // The payload is compared directly with Key. The handler runs on the publisher's
            // thread, so the handlers are detached before Publish returns.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n =>
            {
                UnsubscribeEvents();
            }, ThreadOption.PublisherThread, true, n => n == this.Key);

            // Only requests for the raw-data plots page are answered. Because this subscription
            // passes false, Prism holds the handler by a weak reference.
            m_getPrintDataToken = m_eventAggregator.GetEvent<GetPrintDataEvent>().Subscribe(n =>
            {
                if (GetDataForPrint != null)
                {
                    ReportPageData data = GetDataForPrint.Invoke();
                    if (data != null)
                    {
                        n.Value.Value.Invoke(data);
                        
                    }
                }
            }, ThreadOption.PublisherThread, false, n => n.Key == Key && n.Value.Key == PageType.RawDataPlots);

            // The page type is checked inside the handler. The requested results module is passed
            // on to SendImage.
            m_getPlotImageEvent = m_eventAggregator.GetEvent<GetPlotImageEvent>().Subscribe(n =>
            {
                KeyValuePair<ResultsModule, PageType> param = n.Value;
                if (param.Value == PageType.RawDataPlots && SendImage != null)
                {
                    SendImage(n.Value.Key);
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // Converted experiments and imported plate setups both rerun the full reload. The
            // imported-plate filter compares its payload directly with Key.
            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe(n =>
                {
                    PostUpdateForNewMultiPlateRunScreenSetModel();
                }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Subscribe(n =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => n == Key);

            // Subscribed only in compliance mode. Otherwise the token stays null, and
            // UnsubscribeEventAggregatorEvents skips it.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_experimentReadOnlyStateChangedToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Subscribe(
                    n =>
                    {
                        UpdateExperimentReadonlyState();
                    }, ThreadOption.UIThread, true, n => n.Key == Key);
            }

            // A true request keeps the panel open and replaces any running timer with a new 2000
            // ms one-shot that closes the panel. Example: two requests one second apart close it
            // two seconds after the second. A false request cancels the timer and leaves the panel
            // as it is.
            m_setTargetPopupStayOpenEventToken = m_eventAggregator.GetEvent<SetTargetPopupStayOpen>().Subscribe(n =>
            {
                if (n.Value.Value)
                {
                    TargetFilterPanelStayOpen = true;
                    DisposeTimer();
                    m_timer = new System.Timers.Timer(2000); // 2000 milliseconds = 2 seconds 
                    m_timer.Elapsed += OnTimedEvent;
                    m_timer.Enabled = true;
                    m_timer.AutoReset = false;
                    m_timer.Start();
                }
                else
                {
                    DisposeTimer();
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.Key == Pages.RawDataPlotsPage);

            // A true payload disables the filter controls, and a false one enables them.
            m_updateAnalysisSettingToken = m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Subscribe(n =>
            {
                IsEnabledFilter = !n.Value;
            }, ThreadOption.UIThread, true, n => n.Key == Key);



        }

        /// <summary>
        /// Updates the action.
        /// </summary>
        public void UpdateAction()
        {
            // Re-sends the current error action to an existing grid. Before the grid exists
            // nothing happens, and the grid is given the action when it is created.
            if (PlateGridViewModel != null)
            {
                PlateGridViewModel.ShowErrorMessageAction = ShowErrorMessageAction;
            }
        }

        /// <summary>
        /// Updates the read only state
        /// </summary>
        private void UpdateExperimentReadonlyState()
        {
            // The container must implement IExtendedExperimentContainer. A result that is not
            // ComplianceExperimentInfo leaves IsExperimentReadonly unchanged.
            ComplianceExperimentInfo info = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;
            if (info != null)
            {
                IsExperimentReadonly = info.IsExperimentReadonly;
            }
        }

        /// <summary>
        /// Every aggregator token is released and set to null, so a repeated call finds nothing
        /// left to unsubscribe. Nothing happens when there is no event aggregator.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator != null)
            {
                if (m_updateWellFilterButtonImageToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateWellFilterButtonImageEvent>().Unsubscribe(m_updateWellFilterButtonImageToken);
                    m_updateWellFilterButtonImageToken = null;
                }

                if (m_updateTargetFilterButtonImageToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateTargetFilterButtonImageEvent>().Unsubscribe(m_updateTargetFilterButtonImageToken);
                    m_updateTargetFilterButtonImageToken = null;
                }

                if (m_postUpdatePropertyValueToken != null)
                {
                    m_eventAggregator.GetEvent<PostUpdatePropertyValue>().Unsubscribe(m_postUpdatePropertyValueToken);
                    m_postUpdatePropertyValueToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_getPlotImageEvent != null)
                {
                    m_eventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageEvent);
                    m_getPlotImageEvent = null;
                }

                if (m_updateConvertedExperimentToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                    m_updateConvertedExperimentToken = null;
                }

                if (m_updateImportedPlateSetupToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Unsubscribe(m_updateImportedPlateSetupToken);
                    m_updateImportedPlateSetupToken = null;
                }

                if (m_setTargetPopupStayOpenEventToken != null)
                {
                    m_eventAggregator.GetEvent<SetTargetPopupStayOpen>().Unsubscribe(m_setTargetPopupStayOpenEventToken);
                    m_setTargetPopupStayOpenEventToken = null;
                }

                if (m_experimentReadOnlyStateChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Unsubscribe(m_experimentReadOnlyStateChangedToken);
                    m_experimentReadOnlyStateChangedToken = null;
                }

                if (m_getPrintDataToken != null)
                {
                    m_eventAggregator.GetEvent<GetPrintDataEvent>().Unsubscribe(m_getPrintDataToken);
                    m_getPrintDataToken = null;
                }

                if (m_updateAnalysisSettingToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Unsubscribe(m_updateAnalysisSettingToken);
                    m_updateAnalysisSettingToken = null;
                }

            }
        }

        /// <summary>
        /// Initializes the selected raw data marker.
        /// </summary>

        private void InitializeSelectedRawDataMarker()
        {
            // Reads the selection that was last stored in the raw data plots model.
            int rawDataSegmentNumber = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentNumber;
            int rawDataSegmentElementNumber = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementNumber;
            SegmentElement rawDataSegmentElementType = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.RawDataSegmentElementType;

            // The stored selection is reused only when both numbers are set and the protocol still
            // has a data marker there. Otherwise the first data marker of the protocol is chosen.
            if (rawDataSegmentNumber != -1 && rawDataSegmentElementNumber != -1 &&
                PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.HasDataMarker(rawDataSegmentNumber, rawDataSegmentElementNumber, rawDataSegmentElementType))
            {
                UpdateSelectedRawDataMarker(rawDataSegmentNumber, rawDataSegmentElementNumber, rawDataSegmentElementType);
            }
            else
            {
                // When the protocol has no data marker, nothing is selected and the grid keeps its
                // previous marker.
                var dataMarker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.FirstData, null, false);
                if (dataMarker != null)
                {
                    m_selectedThermalProfileDataMarker = dataMarker;

                    double xStart = 0;
                    double xEnd = 0;

                    MiniThermalProfileDataMarkerUtil.GetXRange(m_selectedThermalProfileDataMarker, PlateRunScreenSetModel.ThermalProfileSetupScreenModel, ref xStart, ref xEnd);

                    // The fallback choice is written back to the raw data plots model. The grid
                    // then gets the marker range, but UpdateRawDataPlots is not called on this
                    // path.
                    PlateRunScreenSetModel.ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(dataMarker.SegmentNumber, dataMarker.SegmentElementIndex, dataMarker.SegmentElementType);
                    PlateGridViewModel.SetSelectedDataMarker(m_selectedThermalProfileDataMarker.SegmentElementType, xStart, xEnd);
                }
            }
        }

        /// <summary>
        /// Updates the selected raw data marker.
        /// </summary>
        /// <param name="segmentNo">The segment no.</param>
        /// <param name="segmentElementNo">The segment element no.</param>
        /// <param name="segmentElementType">Type of the segment element.</param>
        private void UpdateSelectedRawDataMarker(int segmentNo, int segmentElementNo, SegmentElement segmentElementType)
        {
            // The grid is updated only when there was no marker or any of the three values differ.
            // Example: selecting segment 2, element 0, plateau twice in a row does nothing the
            // second time.
            bool needToFire = false;

            if (m_selectedThermalProfileDataMarker == null)
            {
                needToFire = true;
                m_selectedThermalProfileDataMarker = new MiniThermalProfileDataMarker();
            }
            else if (m_selectedThermalProfileDataMarker.SegmentNumber != segmentNo ||
                m_selectedThermalProfileDataMarker.SegmentElementIndex != segmentElementNo ||
                m_selectedThermalProfileDataMarker.SegmentElementType != segmentElementType)
            {
                needToFire = true;
            }

            if (needToFire)
            {
                m_selectedThermalProfileDataMarker.SegmentNumber = segmentNo;
                m_selectedThermalProfileDataMarker.SegmentElementIndex = segmentElementNo;
                m_selectedThermalProfileDataMarker.SegmentElementType = segmentElementType;

                // Segment -1 clears the marker's segment and skips both the range and the redraw
                // below.
                if (segmentNo == -1)
                {
                    m_selectedThermalProfileDataMarker.ThermalProfileProtocolSegment = null;
                }
                else
                {
                    m_selectedThermalProfileDataMarker.ThermalProfileProtocolSegment = (ThermalProfileProtocolSegment)PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segmentNo];
                }

                if (m_selectedThermalProfileDataMarker.SegmentNumber != -1)
                {
                    double xStart = 0;
                    double xEnd = 0;

                    MiniThermalProfileDataMarkerUtil.GetXRange(m_selectedThermalProfileDataMarker, PlateRunScreenSetModel.ThermalProfileSetupScreenModel, ref xStart, ref xEnd);

                    // A missing or unparsable SimulationMode setting leaves this false.
                    bool simulationMode = false;
                    bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("SimulationMode"), out simulationMode);
                    if (simulationMode && m_selectedThermalProfileDataMarker.SegmentElementType == SegmentElement.Plateau)
                    {
                        // In simulation mode a plateau range starts one unit later. For example,
                        // 10 to 20 becomes 11 to 20.
                        xStart++;
                    }

                    PlateGridViewModel.SetSelectedDataMarker(m_selectedThermalProfileDataMarker.SegmentElementType,xStart, xEnd);
                    PlateGridViewModel.UpdateRawDataPlots(segmentNo, segmentElementNo, segmentElementType);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the events.
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Handlers are removed from the exact instances saved during the last reload, and each
            // reference is then cleared.
            if (m_filterModel != null)
            {
                m_filterModel.FilterChanged -= FilterModel_OnFilterChange;
                m_filterModel = null;
            }
            if (m_rawDataPlotsModel != null)
            {
                m_rawDataPlotsModel.RawDataPlotsModelChanged -= RawDataPlotsSetupModel_RawDataPlotsModelChanged;
                m_rawDataPlotsModel = null;
                // Dropping the pending change stops a running worker's completion from starting an
                // update meant for the detached model.
                m_pendingRawDataPlotsChangedArgs = null;
            }
            if (m_thermalProfileProtocolModel != null)
            {
                m_thermalProfileProtocolModel.ElementChanged -= ThermalProfileProtocol_ElementChanged;
                m_thermalProfileProtocolModel = null;
            }

            // The mini profile is cleaned up but stays in the property until the next reload
            // replaces it.
            if (MiniThermalProfileViewModel != null)
            {
                MiniThermalProfileViewModel.WheelScrollThermalProfileAction = null;
                MiniThermalProfileViewModel.CleanUp();
            }
            // Clearing the marker makes the next selection count as a change, so the grid is
            // always updated after a reload.
            m_selectedThermalProfileDataMarker = null;
            DisposeTimer();
        }

        /// <summary>
        /// Used to check blockType changed or not
        /// </summary>
        /// <param name="totalWells">total number of wells.</param>
        /// <returns> true if changed, else returns false.</returns>
        private bool IsBlockTypeChanged(int totalWells)
        {
            // Compares the stored flag with whether the given count is 384. Example: a stored
            // 384-well flag and 96 wells returns true.
            if (Is384WellsBlockType == (totalWells == 384))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used to check well type changed or not
        /// </summary>
        /// <param name="eventArg">the well event data.</param>
        /// <returns> true if changed, else returns false.</returns>
        private bool IsWellTypeChanged(ItemEventArgs<IPlateProtocolWell> eventArg)
        {
            // Only an item-changed event whose cause is a WellTypeChangedEventArgs counts as a
            // well type change.
            var itemChangedEventArgs = eventArg as ItemChangedEventArgs<IPlateProtocolWell>;
            if (itemChangedEventArgs != null && itemChangedEventArgs.CauseEventArgs is WellTypeChangedEventArgs)
            {
                return true;
            };

            return false;
        }

        /// <summary>
        /// Stops the timer, removes the handler, disposes it and clears the field. With no timer it
        /// does nothing, which is why the panel, popup and unsubscribe paths can all call it
        /// freely.
        /// </summary>
        public void DisposeTimer()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer.Elapsed -= OnTimedEvent;
                m_timer.Dispose();
                m_timer = null;
            }
        }
        #endregion
    }
}
